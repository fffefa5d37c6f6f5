namespace Jalmenex.GeneralData
{
    using System;

    /// <summary>
    /// Тип параметра «перечисление»: значение — один из элементов своего перечисления.
    /// </summary>
    public class EnumType : TypeBase
    {
        /// <summary>
        /// Инициализирует тип перечисления.
        /// </summary>
        public EnumType()
        {
            this.Name = "Перечисление";
        }

        /// <inheritdoc/>
        public override string GetError(object value, object minValue, object maxValue)
        {
            if (!(value is Enum) || !Enum.IsDefined(value.GetType(), value))
            {
                return "Значение должно быть элементом перечисления.";
            }

            return null;
        }
    }
}
