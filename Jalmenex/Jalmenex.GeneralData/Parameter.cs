namespace Jalmenex.GeneralData
{
    using System;
    using System.ComponentModel;
    using System.IO;
    using System.Xml;
    using System.Xml.Serialization;

    /// <summary>
    /// Параметр конфигурации программируемого реле, связанный с экспортируемым свойством элемента программы.
    /// </summary>
    public class Parameter
    {
        private object value;
        private string description = string.Empty;

        /// <summary>
        /// Происходит при установке значения параметра.
        /// </summary>
        public event EventHandler ValueChanged;

        /// <summary>
        /// Инициализирует параметр (для сериализации).
        /// </summary>
        public Parameter()
        {
        }

        /// <summary>
        /// Инициализирует параметр с указанными именем и идентификатором.
        /// </summary>
        /// <param name="name">Имя параметра.</param>
        /// <param name="id">Идентификатор параметра.</param>
        public Parameter(string name, int id)
        {
            this.Name = name;
            this.Id = id;
        }

        /// <summary>
        /// Возвращает или устанавливает идентификатор параметра.
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// Возвращает или устанавливает имя параметра.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Возвращает или устанавливает группу параметра.
        /// </summary>
        public string Group { get; set; }

        /// <summary>
        /// Возвращает или устанавливает категорию параметра.
        /// </summary>
        public string Category { get; set; }

        /// <summary>
        /// Возвращает или устанавливает описание параметра (не <see langword="null"/>: по нему ищут параметры).
        /// </summary>
        public string Description
        {
            get { return this.description; }
            // Null is stored as an empty string, so searches by description never meet null.
            set { this.description = value ?? string.Empty; }
        }

        /// <summary>
        /// Возвращает или устанавливает заголовок маркера, к которому привязан параметр.
        /// </summary>
        public string VisualGroupName { get; set; }

        /// <summary>
        /// Возвращает или устанавливает идентификатор экспортируемого свойства, значение которого задает параметр.
        /// </summary>
        public Guid IdExportParameter { get; set; }

        /// <summary>
        /// Возвращает или устанавливает тип данных параметра.
        /// </summary>
        public TypeBase TypeParameter { get; set; }

        /// <summary>
        /// Возвращает или устанавливает значение параметра.
        /// </summary>
        [XmlIgnore]
        public object Value
        {
            get
            {
                return this.value;
            }

            set
            {
                this.value = value;
                // Raised after the field is set, so handlers read the new value. It fires on every
                // assignment, even when the value is unchanged.
                this.ValueChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Возвращает или устанавливает значение по умолчанию.
        /// </summary>
        [XmlIgnore]
        public object DefaultValue { get; set; }

        /// <summary>
        /// Возвращает или устанавливает наименьшее значение.
        /// </summary>
        [XmlIgnore]
        public object MinValue { get; set; }

        /// <summary>
        /// Возвращает или устанавливает наибольшее значение.
        /// </summary>
        [XmlIgnore]
        public object MaxValue { get; set; }

        /// <summary>
        /// Значение <see cref="Value"/> в XML (для сериализации).
        /// </summary>
        [XmlAnyElement("Value")]
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public XmlElement ValueXml
        {
            // A null value yields no element, so nothing is written for it. On load the setter is
            // then not called and the field stays null.
            get { return ToXml("Value", this.value); }
            // Writes the field directly, so loading from XML never raises ValueChanged.
            set { this.value = FromXml(value); }
        }

        /// <summary>
        /// Значение <see cref="DefaultValue"/> в XML (для сериализации).
        /// </summary>
        [XmlAnyElement("DefaultValue")]
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public XmlElement DefaultValueXml
        {
            get { return ToXml("DefaultValue", this.DefaultValue); }
            set { this.DefaultValue = FromXml(value); }
        }

        /// <summary>
        /// Значение <see cref="MinValue"/> в XML (для сериализации).
        /// </summary>
        [XmlAnyElement("MinValue")]
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public XmlElement MinValueXml
        {
            get { return ToXml("MinValue", this.MinValue); }
            set { this.MinValue = FromXml(value); }
        }

        /// <summary>
        /// Значение <see cref="MaxValue"/> в XML (для сериализации).
        /// </summary>
        [XmlAnyElement("MaxValue")]
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public XmlElement MaxValueXml
        {
            get { return ToXml("MaxValue", this.MaxValue); }
            set { this.MaxValue = FromXml(value); }
        }

        /// <summary>
        /// Записывает значение любого типа в элемент XML: имя типа в атрибуте Type, значение — XML его типа
        /// (<see cref="TimeSpan"/>, который XmlSerializer пишет пустым, — текстом вида PT1M30S).
        /// </summary>
        private static XmlElement ToXml(string name, object value)
        {
            if (value == null)
            {
                return null;
            }

            var type = value.GetType();
            var element = new XmlDocument().CreateElement(name);
            // Full type name plus the assembly's short name, with no version or key. For an int
            // this is "System.Int32, " followed by the core library's name.
            element.SetAttribute("Type", type.FullName + ", " + type.Assembly.GetName().Name);
            // A TimeSpan is written as text, e.g. 90 seconds becomes "PT1M30S". FromXml reads it
            // back by the same rule.
            if (value is TimeSpan time)
            {
                element.InnerText = XmlConvert.ToString(time);
                return element;
            }

            using (var text = new StringWriter())
            {
                // An XML declaration is not allowed inside element content, so it must be left out
                // before the text goes into InnerXml.
                using (var writer = XmlWriter.Create(text, new XmlWriterSettings { OmitXmlDeclaration = true }))
                {
                    // The inner using closes the writer before text.ToString(), so all output is
                    // flushed into the StringWriter first.
                    new XmlSerializer(type).Serialize(writer, value);
                }

                // The content is the serializer's own root, e.g. <Value
                // Type="…"><int>5</int></Value>.
                element.InnerXml = text.ToString();
            }

            return element;
        }

        /// <summary>
        /// Читает значение, записанное <see cref="ToXml"/>; тип значения должен быть известен <see cref="KnownTypesBinder"/>.
        /// </summary>
        private static object FromXml(XmlElement element)
        {
            if (element == null)
            {
                return null;
            }

            // With throwOnError true, a name that cannot be resolved throws TypeLoadException
            // instead of returning null.
            var type = Type.GetType(element.GetAttribute("Type"), true);
            // Checked before any XmlSerializer is built, so only types known to KnownTypesBinder
            // are deserialized from the file.
            if (!KnownTypesBinder.IsKnown(type))
            {
                throw new InvalidOperationException(string.Format("Тип значения \"{0}\" не допускается в файле проекта.", type.FullName));
            }

            if (type == typeof(TimeSpan))
            {
                return XmlConvert.ToTimeSpan(element.InnerText);
            }

            // "*" picks the first child element, which is the root ToXml wrote; text and
            // whitespace around it are skipped.
            using (var reader = new XmlNodeReader(element.SelectSingleNode("*")))
            {
                return new XmlSerializer(type).Deserialize(reader);
            }
        }
    }
}
