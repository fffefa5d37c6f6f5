using System.Collections.Generic;

namespace Jalmenex.GeneralData
{
    /// <summary>
    /// Категория экспортируемых свойств элемента программы.
    /// </summary>
    public class CategoryViewModel
    {
        /// <summary>
        /// Инициализирует категорию.
        /// </summary>
        /// <param name="name">Имя категории.</param>
        /// <param name="properties">Свойства категории.</param>
        public CategoryViewModel(string name, IList<PropertyViewModel> properties)
        {
            this.Name = name;
            this.Properties = properties;
        }

        /// <summary>
        /// Возвращает имя категории.
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// Возвращает свойства категории.
        /// </summary>
        public IList<PropertyViewModel> Properties { get; }
    }
}
