using System;

namespace Jalmenex.Updater
{
    /// <summary>
    /// Описывает элемент, требующий возможного обновления.
    /// </summary>
    public sealed class Parameter
    {
        /// <summary>
        /// Получает имя файла относительно папки исполняемой программы.
        /// </summary>
        public string Name
        {
            get { return name; }
        }

        /// <summary>
        /// Получает или задает md5 хэш файла.
        /// </summary>
        public string Hash
        {
            get { return hash; }
            set { hash = value; }
        }

        [NonSerialized]
        private string error;

        public string SourceFileName { get; set; }

        public string CommandArguments { get; set; }

        /// <summary>
        /// Получает или задает ошибку загруки файла.
        /// </summary>
        public string Error
        {
            get { return error; }
            set { error = value; }
        }

        /// <summary>
        /// Получает или задает полный путь на компьютере для загрузки файла.
        /// </summary>
        public string FileLoaded
        {
            get { return fullName; }
            set { fullName = value; }
        }

        /// <summary>
        /// Получает или задает флаг обновления, если True файл был однажды обновлен загрузчиком.
        /// </summary>
        public bool IsUpdated
        {
            get { return isUpdated; }
            set { isUpdated = value; }
        }

        /// <summary>
        /// Получает или задает опции для исполняемого файла.
        /// </summary>
        public Flags Flags
        {
            get { return flags; }
            set { flags = value; }
        }

        /// <summary>
        /// Получает или задает имя файла, по версии которого определяется необходимость обновления.
        /// </summary>
        public string FileComparison
        {
            get { return fileComparison; }
            set { fileComparison = value; }
        }

        private string fullName;

        private string name;

        private string hash;

        [NonSerialized]
        private bool isUpdated;

        private Flags flags;

        private string fileComparison;

        /// <summary>
        /// -1 marks a missing version.
        /// </summary>
        [NonSerialized]
        private int version = -1;

        /// <summary>
        /// Создание экземпляра расширения.
        /// </summary>
        /// <param name="attr">Строка в конфигурации определяющая файл.</param>
        /// <example>
        /// String line = "File: MyProgram.exe d411cda71ed1c90a53645a7c88f7ffa5 PostExecutable".
        /// Parameter param = new Parameter(line);
        /// </example>
        public Parameter(string attr)
        {
            // Fields are separated by single spaces, so a doubled space yields an empty entry and
            // shifts the later fields.
            string[] sub = attr.Split(' ');
            // A short line leaves the remaining fields unset: "a.exe" gives a null hash and
            // Flags.None.
            try
            {
                name = sub[0];
                hash = sub[1];
                // Matching ignores case. A combination must be written without spaces, e.g.
                // "PostExecutable,Delete". An unknown name throws ArgumentException, which the
                // catch below does not handle.
                flags = (Flags)Enum.Parse(typeof(Flags), sub[2], true);
            }
            catch (IndexOutOfRangeException)
            { }
        }

        /// <summary>
        /// True only for a positive version, so both the default -1 and zero count as absent.
        /// </summary>
        public static bool IsExistVersion(Parameter p)
        {
            return p.Version > 0;
        }

        public override string ToString()
        {
            return name;
        }

        /// <summary>
        /// Версия для сравнения с версией этого файла. Обекутальный параметр.
        /// </summary>
        public int Version
        {
            get { return version; }
            set { version = value; }
        }
    }
}
