namespace Jalmenex.GeneralData
{
    using System.ComponentModel;

    /// <summary>
    /// Количество бит данных последовательного порта (значение — число бит).
    /// </summary>
    public enum DataBits
    {
        /// <summary>5 бит.</summary>
        [Description("5")]
        Five = 5,

        /// <summary>6 бит.</summary>
        [Description("6")]
        Six = 6,

        /// <summary>7 бит.</summary>
        [Description("7")]
        Seven = 7,

        /// <summary>8 бит.</summary>
        [Description("8")]
        Eight = 8,
    }
}
