namespace Jalmenex.GeneralData
{
    using System;
    using System.Linq;
    using Jalmenex.GeneralData.Helpers;

    /// <summary>
    /// Пользовательский тип параметра: значение — один из ключей <see cref="UserValuePairs"/> или индекс элемента
    /// (так задается значение нового параметра из экспортируемого свойства).
    /// </summary>
    public class UserType : TypeBase
    {
        private ItemDictionary<string, string>[] userValuePairs;

        /// <summary>
        /// Происходит при изменении элементов типа.
        /// </summary>
        public event EventHandler TypeChanged;

        /// <summary>
        /// Возвращает или устанавливает элементы типа (ключ — допустимое значение параметра, значение — его отображение).
        /// </summary>
        public ItemDictionary<string, string>[] UserValuePairs
        {
            get
            {
                return this.userValuePairs;
            }

            set
            {
                this.userValuePairs = value;
                this.TypeChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <inheritdoc/>
        public override string GetError(object value, object minValue, object maxValue)
        {
            var key = value is int index && this.userValuePairs != null && index >= 0 && index < this.userValuePairs.Length ? this.userValuePairs[index].Key : value as string;
            if (key == null || this.userValuePairs == null || !this.userValuePairs.Any(item => item.Key == key))
            {
                return string.Format("Значение должно быть одним из элементов типа \"{0}\".", this.Name);
            }

            return null;
        }
    }
}
