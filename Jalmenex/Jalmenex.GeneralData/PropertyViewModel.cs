using System;
using Jalmenex.Compiling.Export;

namespace Jalmenex.GeneralData
{
    /// <summary>
    /// Модель представления экспортируемого свойства элемента программы.
    /// </summary>
    public class PropertyViewModel : BaseViewModel
    {
        private bool isUsed;

        /// <summary>
        /// Инициализирует модель для экспортируемого свойства.
        /// </summary>
        /// <param name="property">Экспортируемое свойство.</param>
        public PropertyViewModel(ExportProperty property)
        {
            this.Property = property;
        }

        /// <summary>
        /// Возвращает экспортируемое свойство.
        /// </summary>
        public ExportProperty Property { get; }

        /// <summary>
        /// Возвращает уникальный идентификатор свойства.
        /// </summary>
        public Guid UniqueId
        {
            get { return this.Property.UniqueId; }
        }

        /// <summary>
        /// Возвращает имя свойства.
        /// </summary>
        public string Name
        {
            get { return this.Property.Name; }
        }

        /// <summary>
        /// Возвращает группу свойства.
        /// </summary>
        public string Group
        {
            get { return this.Property.Group; }
        }

        /// <summary>
        /// Возвращает категорию свойства.
        /// </summary>
        public string Category
        {
            get { return this.Property.Category; }
        }

        /// <summary>
        /// Возвращает значение свойства по умолчанию.
        /// </summary>
        public object DefaultValue
        {
            get { return this.Property.DefaultValue; }
        }

        /// <summary>
        /// Возвращает или устанавливает флаг: свойство уже задается параметром конфигурации.
        /// </summary>
        public bool IsUsed
        {
            get
            {
                return this.isUsed;
            }

            set
            {
                this.isUsed = value;
                this.OnPropertyChanged(() => this.IsUsed);
            }
        }
    }
}
