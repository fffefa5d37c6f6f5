using System;
using System.Linq;

namespace Jalmenex.General
{
    /// <summary>
    /// Набор дней недели — составное значение параметра. Дни хранятся битами маски Days: бит 0 — понедельник, …, бит 6 — воскресенье.
    /// </summary>
    [Serializable]
    public class DayWeekLogic : ICompositeType
    {
        // Краткие имена дней по битам маски.
        private static readonly string[] Names = { "Пн", "Вт", "Ср", "Чт", "Пт", "Сб", "Вс" };

        private byte days;

        /// <summary>
        /// Происходит при включении или выключении дня.
        /// </summary>
        [field: NonSerialized]
        public event EventHandler ValueChanged;

        /// <summary>
        /// Возвращает маску дней (бит 0 — понедельник, …, бит 6 — воскресенье).
        /// </summary>
        public byte Days
        {
            get { return this.days; }
        }

        /// <summary>Понедельник.</summary>
        public bool Monday { get { return this.Get(0); } set { this.Set(0, value); } }
        /// <summary>Вторник.</summary>
        public bool Tuesday { get { return this.Get(1); } set { this.Set(1, value); } }
        /// <summary>Среда.</summary>
        public bool Wednesday { get { return this.Get(2); } set { this.Set(2, value); } }
        /// <summary>Четверг.</summary>
        public bool Thursday { get { return this.Get(3); } set { this.Set(3, value); } }
        /// <summary>Пятница.</summary>
        public bool Friday { get { return this.Get(4); } set { this.Set(4, value); } }
        /// <summary>Суббота.</summary>
        public bool Saturday { get { return this.Get(5); } set { this.Set(5, value); } }
        /// <summary>Воскресенье.</summary>
        public bool Sunday { get { return this.Get(6); } set { this.Set(6, value); } }

        /// <summary>
        /// Читает набор дней из текста вида <see cref="ToString"/> ("Пн, Ср, Сб").
        /// </summary>
        /// <param name="text">Краткие имена дней через запятую.</param>
        /// <param name="value">Прочитанный набор дней или <see langword="null"/>.</param>
        /// <returns><see langword="true"/>, если каждое имя — краткое имя дня.</returns>
        public static bool TryParse(string text, out DayWeekLogic value)
        {
            value = new DayWeekLogic();
            foreach (var name in text.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int bit = Array.IndexOf(Names, name.Trim());
                if (bit < 0)
                {
                    value = null;
                    return false;
                }

                value.Set(bit, true);
            }

            return true;
        }

        private bool Get(int bit)
        {
            return (this.days & (1 << bit)) != 0;
        }

        private void Set(int bit, bool value)
        {
            this.days = (byte)(value ? this.days | (1 << bit) : this.days & ~(1 << bit));
            this.ValueChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Сравнивает набор дней с другим значением.
        /// </summary>
        public override bool Equals(object obj)
        {
            return obj is DayWeekLogic other && other.days == this.days;
        }

        /// <summary>
        /// Возвращает хэш-код набора дней.
        /// </summary>
        public override int GetHashCode()
        {
            return this.days;
        }

        /// <summary>
        /// Возвращает краткие имена дней через запятую, например "Пн, Ср, Сб".
        /// </summary>
        public override string ToString()
        {
            return string.Join(", ", Enumerable.Range(0, Names.Length).Where(this.Get).Select(bit => Names[bit]));
        }
    }
}
