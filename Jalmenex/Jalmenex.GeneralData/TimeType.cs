namespace Jalmenex.GeneralData
{
    using System;

    /// <summary>
    /// Тип параметра «интервал времени» (<see cref="TimeSpan"/>).
    /// </summary>
    public class TimeType : TypeBase
    {
        /// <summary>
        /// Инициализирует тип интервала времени.
        /// </summary>
        public TimeType()
        {
            this.Name = "Время";
        }

        /// <inheritdoc/>
        public override string GetError(object value, object minValue, object maxValue)
        {
            if (!(value is TimeSpan time))
            {
                return "Значение должно быть интервалом времени.";
            }

            return GetRangeError(time, minValue as TimeSpan?, maxValue as TimeSpan?);
        }
    }
}
