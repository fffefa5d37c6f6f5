namespace Jalmenex.GeneralData
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Xml;
    using System.Xml.Linq;
    using System.Xml.Serialization;

    /// <summary>
    /// Файл проекта (*.owle): XML-документ с именованными разделами по порядку.
    /// <code>
    /// &lt;Project&gt;
    ///   &lt;Section Name="Configuration" Type="Jalmenex.GeneralData.Configuration, Jalmenex.GeneralData"&gt;&lt;Configuration&gt;…&lt;/Configuration&gt;&lt;/Section&gt;
    ///   &lt;Section Name="ExportElements" Binary="true"&gt;(данные BinaryFormatter в base64)&lt;/Section&gt;
    /// &lt;/Project&gt;
    /// </code>
    /// Раздел с объектом без значения (null) пишется без Type и читается как null; так же читается раздел,
    /// тип которого не входит в известные типы.
    /// </summary>
    public class SerializationManager : IDisposable
    {
        /// <summary>
        /// Static and shared by all instances; every access goes through the lock in GetSerializer.
        /// </summary>
        private static readonly Dictionary<string, XmlSerializer> Serializers = new Dictionary<string, XmlSerializer>();
        private readonly Type[] knownTypes;

        /// <summary>
        /// Инициализирует файл проекта.
        /// </summary>
        /// <param name="knownTypes">Типы, которые могут встретиться в объектах разделов (объект раздела другого типа не читается).</param>
        public SerializationManager(params Type[] knownTypes)
        {
            // Passing an explicit null for params gives a null array; an empty one keeps Contains
            // and Concat working.
            this.knownTypes = knownTypes ?? Type.EmptyTypes;
            this.Sections = new List<Section>();
        }

        /// <summary>
        /// Возвращает разделы файла проекта.
        /// </summary>
        public List<Section> Sections { get; private set; }

        /// <summary>
        /// Загружает разделы из файла проекта.
        /// </summary>
        /// <param name="file">Путь к файлу проекта.</param>
        /// <exception cref="InvalidOperationException">Файл не удалось прочитать или разобрать.</exception>
        public void LoadFromFile(string file)
        {
            try
            {
                var root = XDocument.Load(file).Root;
                // A well-formed XML file with another root is rejected as an XmlException and
                // wrapped below like any parse error.
                if (root.Name != "Project")
                {
                    throw new XmlException("Корневой элемент не Project.");
                }

                // ToList runs before the assignment, so a failing section leaves the previously
                // loaded list unchanged.
                this.Sections = root.Elements("Section").Select(this.ReadSection).ToList();
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is ArgumentException || ex is NotSupportedException ||
                                       ex is XmlException || ex is FormatException || ex is TypeLoadException || ex is InvalidOperationException)
            {
                // Covers a bad base64 (FormatException), an unresolvable type name
                // (TypeLoadException) and a missing or malformed section body
                // (InvalidOperationException).
                throw new InvalidOperationException(string.Format("Не удалось открыть файл проекта \"{0}\": {1}", file, ex.Message), ex);
            }
        }

        /// <summary>
        /// Сохраняет разделы в файл проекта.
        /// </summary>
        /// <param name="file">Путь к файлу проекта.</param>
        /// <exception cref="InvalidOperationException">Объект раздела не сериализуется в XML или файл не удалось записать.</exception>
        public void SaveToFile(string file)
        {
            // Built outside the try: an XmlSerializer error escapes as is, and the file is not
            // touched because Save is never reached.
            var document = new XDocument(new XElement("Project", this.Sections.Select(this.WriteSection)));
            try
            {
                document.Save(file);
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is ArgumentException || ex is NotSupportedException)
            {
                throw new InvalidOperationException(string.Format("Не удалось сохранить файл проекта \"{0}\": {1}", file, ex.Message), ex);
            }
        }

        /// <summary>
        /// Освобождает разделы.
        /// </summary>
        public void Dispose()
        {
            // Only empties the list; the Section objects themselves stay usable.
            this.Sections.Clear();
        }

        private XElement WriteSection(Section section)
        {
            var element = new XElement("Section", new XAttribute("Name", section.Name));
            // Data wins: a section holding both Data and Object is written as binary only.
            if (section.Data != null)
            {
                element.Add(new XAttribute("Binary", true), Convert.ToBase64String(section.Data));
            }
            else if (section.Object != null)
            {
                var type = section.Object.GetType();
                var document = new XDocument();
                using (var writer = document.CreateWriter())
                {
                    this.GetSerializer(type).Serialize(writer, section.Object);
                }

                // Same type-name form as Parameter uses: full name plus the assembly's short name,
                // with no version.
                element.Add(new XAttribute("Type", type.FullName + ", " + type.Assembly.GetName().Name), document.Root);
            }

            return element;
        }

        private Section ReadSection(XElement element)
        {
            var section = new Section((string)element.Attribute("Name"));
            var typeName = (string)element.Attribute("Type");
            // Binary is checked first. A missing attribute gives null, which is not true.
            if ((bool?)element.Attribute("Binary") == true)
            {
                section.Data = Convert.FromBase64String(element.Value);
            }
            else if (typeName != null)
            {
                var type = Type.GetType(typeName, true);
                // A type outside knownTypes is not an error; the section is kept with Object null.
                if (this.knownTypes.Contains(type))
                {
                    using (var reader = element.Elements().First().CreateReader())
                    {
                        section.Object = this.GetSerializer(type).Deserialize(reader);
                    }
                }
            }

            return section;
        }

        /// <summary>
        /// Возвращает сериализатор типа с известными типами: созданный однажды, он хранится, потому что каждый
        /// такой сериализатор порождает новую сборку, которая не выгружается.
        /// </summary>
        private XmlSerializer GetSerializer(Type type)
        {
            // The key lists the type and then all known types in order, e.g. A with [B, C] gives
            // "A…;B…;C…". The same set in another order gets its own serializer.
            var key = string.Join(";", new[] { type }.Concat(this.knownTypes).Select(item => item.AssemblyQualifiedName));
            lock (Serializers)
            {
                XmlSerializer serializer;
                if (!Serializers.TryGetValue(key, out serializer))
                {
                    serializer = new XmlSerializer(type, this.knownTypes);
                    Serializers.Add(key, serializer);
                }

                return serializer;
            }
        }
    }
}
