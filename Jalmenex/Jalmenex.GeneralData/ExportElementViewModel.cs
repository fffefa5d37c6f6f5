using System.Collections.Generic;
using System.Linq;
using Jalmenex.Compiling.Export;

namespace Jalmenex.GeneralData
{
    /// <summary>
    /// Модель представления экспортируемого элемента программы: его свойства по категориям.
    /// </summary>
    public class ExportElementViewModel : BaseViewModel
    {
        private bool isExpanded;

        /// <summary>
        /// Инициализирует модель, группируя свойства элемента по категориям.
        /// </summary>
        /// <param name="element">Экспортируемый элемент.</param>
        public ExportElementViewModel(ExportElement element)
        {
            this.Name = element.Name;
            this.Categories = element.GetParameters()
                .GroupBy(item => item.Category)
                .Select(group => new CategoryViewModel(group.Key, group.Select(item => new PropertyViewModel(item)).ToList()))
                .ToList();
        }

        /// <summary>
        /// Возвращает последний раскрытый элемент.
        /// </summary>
        public static ExportElementViewModel CurrentExpanded { get; private set; }

        /// <summary>
        /// Возвращает имя элемента.
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// Возвращает категории свойств элемента.
        /// </summary>
        public IList<CategoryViewModel> Categories { get; }

        /// <summary>
        /// Возвращает или устанавливает флаг раскрытия элемента; раскрытый элемент становится <see cref="CurrentExpanded"/>.
        /// </summary>
        public bool IsExpanded
        {
            get
            {
                return this.isExpanded;
            }

            set
            {
                this.isExpanded = value;
                if (value)
                {
                    CurrentExpanded = this;
                }

                this.OnPropertyChanged(() => this.IsExpanded);
            }
        }
    }
}
