namespace Jalmenex.Updater
{
    /// <summary>
    /// Обновление интерфейса пользователя во время обновления.
    /// </summary>
    public interface IHost
    {
        /// <summary>
        /// Запускает обновление текста в указанном интерфейсе.
        /// </summary>
        /// <param name="text">Текст для обновления.</param>
        void SetText(string text);
    }
}
