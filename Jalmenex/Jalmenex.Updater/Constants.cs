namespace Jalmenex.Updater
{
    /// <summary>
    /// Константы.
    /// </summary>
    public sealed class Constants
    {
        /// <summary>
        /// Private so the class is never instantiated; it only holds constants.
        /// </summary>
        private Constants() { }

        /// <summary>
        /// Имя конфигурационного файла.
        /// </summary>
        public const string ConfigFileName = "config.cfg";
    }
}
