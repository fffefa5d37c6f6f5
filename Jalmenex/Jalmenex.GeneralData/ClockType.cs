/*
 * Checks a ClockValue parameter. GetError returns a message when the value lies outside
 * 00:00–23:59 or before or after the optional bounds, and null when the value passes. Bounds are
 * compared as minutes since midnight, computed by ToMinutes.
 */
namespace Jalmenex.GeneralData
{
    using Jalmenex.General;

    /// <summary>
    /// Тип параметра «время суток» (<see cref="ClockValue"/>).
    /// </summary>
    public class ClockType : TypeBase
    {
        /// <summary>
        /// Инициализирует тип времени суток.
        /// </summary>
        public ClockType()
        {
            this.Name = "Часы";
        }

        /// <inheritdoc/>
        public override string GetError(object value, object minValue, object maxValue)
        {
            if (!(value is ClockValue clock) || clock.Hours < 0 || clock.Hours > 23 || clock.Minutes < 0 || clock.Minutes > 59)
            {
                return "Значение должно быть временем суток от 00:00 до 23:59.";
            }

            // A bound that is not a ClockValue, such as null, means there is no limit. For
            // example, 08:30 is 510 minutes and is rejected against a 09:00 minimum, which is 540.
            if (minValue is ClockValue min && ToMinutes(clock) < ToMinutes(min))
            {
                return "Время должно быть не раньше " + min + ".";
            }

            if (maxValue is ClockValue max && ToMinutes(clock) > ToMinutes(max))
            {
                return "Время должно быть не позже " + max + ".";
            }

            return null;
        }

        private static int ToMinutes(ClockValue clock)
        {
            return clock.Hours * 60 + clock.Minutes;
        }
    }
}
