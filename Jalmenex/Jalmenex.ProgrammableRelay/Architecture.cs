namespace Jalmenex.ProgrammableRelay
{
    /// <summary>
    /// Архитектура процессора программируемого реле; записывается в заголовок программы (см. <see cref="Generator"/>).
    /// </summary>
    public enum Architecture : byte
    {
        /// <summary>8-разрядный процессор.</summary>
        Bit8 = 8,

        /// <summary>16-разрядный процессор.</summary>
        Bit16 = 16,

        /// <summary>32-разрядный процессор.</summary>
        Bit32 = 32,
    }
}
