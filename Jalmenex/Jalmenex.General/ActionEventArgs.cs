using System;

namespace Jalmenex.General
{
    /// <summary>
    /// Аргументы события с двумя значениями.
    /// </summary>
    /// <typeparam name="T1">Тип первого значения.</typeparam>
    /// <typeparam name="T2">Тип второго значения.</typeparam>
    public class ActionEventArgs<T1, T2> : EventArgs
    {
        /// <summary>
        /// Инициализирует аргументы события указанными значениями.
        /// </summary>
        /// <param name="arg1">Первое значение.</param>
        /// <param name="arg2">Второе значение.</param>
        public ActionEventArgs(T1 arg1, T2 arg2)
        {
            this.Arg1 = arg1;
            this.Arg2 = arg2;
        }

        /// <summary>
        /// Возвращает первое значение.
        /// </summary>
        public T1 Arg1 { get; }

        /// <summary>
        /// Возвращает второе значение.
        /// </summary>
        public T2 Arg2 { get; }
    }
}
