using System;
using System.ComponentModel;
using System.Windows;

namespace Jalmenex.GeneralData
{
    /// <summary>
    /// Окно представления.
    /// </summary>
    public interface IWindow
    {
        /// <summary>
        /// Возвращает или устанавливает окно-владелец.
        /// </summary>
        Window Owner { get; set; }

        /// <summary>
        /// Возвращает или устанавливает результат диалога.
        /// </summary>
        bool? DialogResult { get; set; }

        /// <summary>
        /// Происходит перед закрытием окна.
        /// </summary>
        event CancelEventHandler Closing;

        /// <summary>
        /// Происходит после закрытия окна.
        /// </summary>
        event EventHandler Closed;

        /// <summary>
        /// Показывает окно.
        /// </summary>
        void Show();

        /// <summary>
        /// Показывает окно как модальный диалог.
        /// </summary>
        /// <returns>Результат диалога.</returns>
        bool? ShowDialog();

        /// <summary>
        /// Закрывает окно.
        /// </summary>
        void Close();
    }
}
