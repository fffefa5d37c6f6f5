using System;

namespace Jalmenex.Updater
{
    /// <summary>
    /// Представляет опции для исполняемых файлов.
    /// </summary>
    [Flags]
    public enum Flags
    { 
        /// <summary>
        /// Нет опций.
        /// </summary>
        None = 0,
        /// <summary>
        /// Выполнить команду после проверки версий.
        /// </summary>
        PostExecutable = 1,
        /// <summary>
        /// По завершанию проверки версий удалить файл.
        /// </summary>
        Delete = 2,
        /// <summary>
        /// Если файл обновлен, то не загружать последующие файлы.
        /// </summary>
        BreakIfUpdated = 4,
    }
}
