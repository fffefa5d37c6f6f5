using System;

namespace Jalmenex.GeneralData
{
    /// <summary>
    /// Данные события закрытия окна представления.
    /// </summary>
    public class ClosingWindowEventArgs : EventArgs
    {
        /// <summary>
        /// Возвращает или устанавливает флаг отмены закрытия окна.
        /// </summary>
        public bool Cancel { get; set; }
    }
}
