/*
 * Checks whether a value suits a real-number parameter. A boxed float or double that is not NaN is
 * accepted, and then the value and any bounds are converted to double and passed to the shared
 * range check.
 */
namespace Jalmenex.GeneralData
{
    using System;
    using System.Globalization;

    /// <summary>
    /// Вещественный тип параметра (<see cref="float"/>, <see cref="double"/>).
    /// </summary>
    public class FloatType : TypeBase
    {
        /// <summary>
        /// Инициализирует вещественный тип.
        /// </summary>
        public FloatType()
        {
            this.Name = "Вещественное число";
        }

        /// <inheritdoc/>
        public override string GetError(object value, object minValue, object maxValue)
        {
            // NaN is rejected here because every comparison with NaN is false. Also, a boxed int
            // such as 5 fails this check.
            if (!(value is float || value is double) || double.IsNaN(Convert.ToDouble(value)))
            {
                return "Значение должно быть вещественным числом.";
            }

            // A missing bound goes on as null. A string bound such as "0.5" is parsed with the
            // invariant culture.
            return GetRangeError(
                Convert.ToDouble(value),
                minValue == null ? (double?)null : Convert.ToDouble(minValue, CultureInfo.InvariantCulture),
                maxValue == null ? (double?)null : Convert.ToDouble(maxValue, CultureInfo.InvariantCulture));
        }
    }
}
