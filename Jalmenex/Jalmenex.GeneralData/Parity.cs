namespace Jalmenex.GeneralData
{
    using System.ComponentModel;

    /// <summary>
    /// Контроль четности последовательного порта (значения совпадают с <see cref="System.IO.Ports.Parity"/>).
    /// </summary>
    public enum Parity
    {
        /// <summary>Без контроля четности.</summary>
        [Description("Нет")]
        None = 0,

        /// <summary>Нечетный.</summary>
        [Description("Нечет")]
        Odd = 1,

        /// <summary>Четный.</summary>
        [Description("Чет")]
        Even = 2,

        /// <summary>Бит четности всегда 1.</summary>
        [Description("Маркер")]
        Mark = 3,

        /// <summary>Бит четности всегда 0.</summary>
        [Description("Пробел")]
        Space = 4,
    }
}
