using System;

namespace Jalmenex.General
{
    /// <summary>
    /// Время суток (часы и минуты) — составное значение параметра.
    /// </summary>
    [Serializable]
    public class ClockValue : ICompositeType
    {
        private int hours;
        private int minutes;

        /// <summary>
        /// Происходит при изменении часов или минут.
        /// </summary>
        [field: NonSerialized]
        public event EventHandler ValueChanged;

        /// <summary>
        /// Инициализирует значение 00:00.
        /// </summary>
        public ClockValue()
        {
        }

        /// <summary>
        /// Инициализирует значение указанными часами и минутами.
        /// </summary>
        /// <param name="hours">Часы (0..23).</param>
        /// <param name="minutes">Минуты (0..59).</param>
        public ClockValue(int hours, int minutes)
        {
            this.hours = hours;
            this.minutes = minutes;
        }

        /// <summary>
        /// Возвращает или устанавливает часы.
        /// </summary>
        public int Hours
        {
            get { return this.hours; }
            set { this.hours = value; this.ValueChanged?.Invoke(this, EventArgs.Empty); }
        }

        /// <summary>
        /// Возвращает или устанавливает минуты.
        /// </summary>
        public int Minutes
        {
            get { return this.minutes; }
            set { this.minutes = value; this.ValueChanged?.Invoke(this, EventArgs.Empty); }
        }

        /// <summary>
        /// Сравнивает время с другим значением.
        /// </summary>
        public override bool Equals(object obj)
        {
            return obj is ClockValue other && other.hours == this.hours && other.minutes == this.minutes;
        }

        /// <summary>
        /// Возвращает хэш-код времени.
        /// </summary>
        public override int GetHashCode()
        {
            return this.hours * 60 + this.minutes;
        }

        /// <summary>
        /// Возвращает время в виде "ЧЧ:ММ".
        /// </summary>
        public override string ToString()
        {
            return this.hours.ToString("00") + ":" + this.minutes.ToString("00");
        }
    }
}
