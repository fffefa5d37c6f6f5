namespace Jalmenex.GeneralData
{
    using System.ComponentModel;

    /// <summary>
    /// Количество стоп-битов последовательного порта (значения совпадают с <see cref="System.IO.Ports.StopBits"/>).
    /// </summary>
    public enum StopBits
    {
        /// <summary>Один стоп-бит.</summary>
        [Description("1")]
        One = 1,

        /// <summary>Два стоп-бита.</summary>
        [Description("2")]
        Two = 2,

        /// <summary>Полтора стоп-бита.</summary>
        [Description("1,5")]
        OnePointFive = 3,
    }
}
