using Jalmenex.ProgrammableRelay;

namespace Jalmenex.Compiling
{
    /// <summary>
    /// Часть программы, которая записывает себя в образ программы.
    /// </summary>
    public interface IBuilder
    {
        /// <summary>
        /// Записывает себя в конец образа программы.
        /// </summary>
        /// <param name="program">Образ программы.</param>
        void Build(ProgramCode program);
    }
}
