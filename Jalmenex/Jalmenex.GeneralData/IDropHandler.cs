using System.Windows;

namespace Jalmenex.GeneralData
{
    /// <summary>
    /// Обработчик перетаскивания данных на элемент.
    /// </summary>
    public interface IDropHandler
    {
        /// <summary>
        /// Обрабатывает сброс данных.
        /// </summary>
        /// <param name="data">Перетаскиваемые данные.</param>
        /// <param name="e">Данные о событии.</param>
        /// <returns>Значение <see langword="true"/>, если данные приняты.</returns>
        bool Drop(IDataObject data, DragEventArgs e);

        /// <summary>
        /// Обрабатывает перемещение данных над элементом.
        /// </summary>
        /// <param name="e">Данные о событии.</param>
        void DragOver(DragEventArgs e);

        /// <summary>
        /// Обрабатывает уход данных с элемента.
        /// </summary>
        /// <param name="e">Данные о событии.</param>
        void DragLeave(DragEventArgs e);
    }
}
