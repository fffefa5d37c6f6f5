using System;

namespace Jalmenex.General
{
    /// <summary>
    /// Составное значение параметра, части которого изменяются по отдельности.
    /// </summary>
    public interface ICompositeType
    {
        /// <summary>
        /// Происходит при изменении любой части значения.
        /// </summary>
        event EventHandler ValueChanged;
    }
}
