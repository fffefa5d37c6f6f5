using System;
using System.Windows;

namespace Jalmenex.GeneralData
{
    /// <summary>
    /// Представление, связанное с моделью представления.
    /// </summary>
    public interface IView
    {
        /// <summary>
        /// Возвращает или устанавливает контекст данных (модель представления).
        /// </summary>
        object DataContext { get; set; }

        /// <summary>
        /// Происходит при выгрузке представления.
        /// </summary>
        event RoutedEventHandler Unloaded;

        /// <summary>
        /// Происходит после инициализации представления.
        /// </summary>
        event EventHandler Initialized;
    }
}
