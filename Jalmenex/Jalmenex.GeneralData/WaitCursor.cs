using System;
using System.Windows;
using System.Windows.Input;

namespace Jalmenex.GeneralData
{
    /// <summary>
    /// Показывает курсор ожидания над окном до вызова <see cref="Dispose"/>.
    /// </summary>
    public sealed class WaitCursor : IDisposable
    {
        private readonly Window window;
        private readonly Cursor previous;

        /// <summary>
        /// Устанавливает курсор ожидания окну <paramref name="window"/>.
        /// </summary>
        /// <param name="window">Окно.</param>
        public WaitCursor(Window window)
        {
            this.window = window;
            this.previous = window.Cursor;
            window.Cursor = Cursors.Wait;
        }

        /// <summary>
        /// Восстанавливает прежний курсор окна.
        /// </summary>
        public void Dispose()
        {
            this.window.Cursor = this.previous;
        }
    }
}
