namespace Jalmenex.GeneralData
{
    using System.ComponentModel;

    /// <summary>
    /// Скорость последовательного порта (значение — бит в секунду).
    /// </summary>
    public enum BaudRate
    {
        /// <summary>1200 бит/с.</summary>
        [Description("1200")]
        Baud1200 = 1200,

        /// <summary>2400 бит/с.</summary>
        [Description("2400")]
        Baud2400 = 2400,

        /// <summary>4800 бит/с.</summary>
        [Description("4800")]
        Baud4800 = 4800,

        /// <summary>9600 бит/с.</summary>
        [Description("9600")]
        Baud9600 = 9600,

        /// <summary>19200 бит/с.</summary>
        [Description("19200")]
        Baud19200 = 19200,

        /// <summary>38400 бит/с.</summary>
        [Description("38400")]
        Baud38400 = 38400,

        /// <summary>57600 бит/с.</summary>
        [Description("57600")]
        Baud57600 = 57600,

        /// <summary>115200 бит/с.</summary>
        [Description("115200")]
        Baud115200 = 115200,
    }
}
