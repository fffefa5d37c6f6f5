using System;

namespace Jalmenex.ProgrammableRelay
{
    /// <summary>
    /// Ошибка подготовки или записи программы программируемого реле.
    /// </summary>
    public class ProgrammableRelayException : Exception
    {
        /// <summary>
        /// Инициализирует исключение с сообщением.
        /// </summary>
        /// <param name="message">Сообщение об ошибке.</param>
        public ProgrammableRelayException(string message) : base(message)
        {
        }

        /// <summary>
        /// Инициализирует исключение с сообщением и исходным исключением.
        /// </summary>
        /// <param name="message">Сообщение об ошибке.</param>
        /// <param name="inner">Исходное исключение.</param>
        public ProgrammableRelayException(string message, Exception inner) : base(message, inner)
        {
        }
    }
}
