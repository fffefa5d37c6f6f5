namespace Jalmenex.Updater
{
    /// <summary>
    /// Определяет метод выводки асинронной функции.
    /// </summary>
    /// <typeparam name="T">Тип параметра метода.</typeparam>
    /// <param name="parameter">Параметр метода.</param>
    public delegate void MethodInvoker<T> (T parameter);
}
