namespace Jalmenex.GeneralData
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml.Linq;

    /// <summary>
    /// Версия внутреннего ПО реле, под которую строится схема, для кода загрузчика устройства (файл mapVersion.xml).
    /// </summary>
    public class VersionSchema
    {
        /// <summary>
        /// Возвращает или устанавливает код загрузчика в шестнадцатеричном виде, например "DE88".
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// Возвращает или устанавливает версию внутреннего ПО, например "2.5".
        /// </summary>
        public string Version { get; set; }

        /// <summary>
        /// Читает карту версий: элементы &lt;Schema Id="DE88" Version="1.0"/&gt; корневого элемента.
        /// </summary>
        /// <param name="file">Путь к файлу mapVersion.xml.</param>
        /// <returns>Версии схем по кодам загрузчиков.</returns>
        public static List<VersionSchema> Load(string file)
        {
            return XDocument.Load(file).Root.Elements("Schema")
                .Select(item => new VersionSchema { Id = (string)item.Attribute("Id"), Version = (string)item.Attribute("Version") })
                .ToList();
        }
    }
}
