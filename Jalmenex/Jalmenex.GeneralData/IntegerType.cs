/*
 * Checks whether a value suits an integer parameter. Only boxed int or long pass; the value and
 * any bounds are then converted to long for the shared range check.
 */
namespace Jalmenex.GeneralData
{
    using System;
    using System.Globalization;

    /// <summary>
    /// Целочисленный тип параметра (<see cref="int"/>, <see cref="long"/>).
    /// </summary>
    public class IntegerType : TypeBase
    {
        /// <summary>
        /// Инициализирует целочисленный тип.
        /// </summary>
        public IntegerType()
        {
            this.Name = "Целое число";
        }

        /// <inheritdoc/>
        public override string GetError(object value, object minValue, object maxValue)
        {
            // A whole double such as 3.0 or a boxed short still fails this type test.
            if (!(value is int || value is long))
            {
                return "Значение должно быть целым числом.";
            }

            // A non-integral bound is rounded by Convert to the nearest even integer, so 2.5
            // becomes 2.
            return GetRangeError(
                Convert.ToInt64(value),
                minValue == null ? (long?)null : Convert.ToInt64(minValue, CultureInfo.InvariantCulture),
                maxValue == null ? (long?)null : Convert.ToInt64(maxValue, CultureInfo.InvariantCulture));
        }
    }
}
