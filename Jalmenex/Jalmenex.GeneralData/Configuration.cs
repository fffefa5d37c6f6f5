namespace Jalmenex.GeneralData
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;
    using System.Xml.Serialization;

    /// <summary>
    /// Конфигурация программируемого реле: параметры, их типы и фоновая картинка схемы.
    /// </summary>
    public class Configuration
    {
        private string title;
        private int widthImageConfig;
        private int heightImageConfig;
        private ImageBrush imageConfiguration;

        /// <summary>
        /// Происходит при изменении заголовка, размеров или картинки конфигурации.
        /// </summary>
        public event EventHandler ConfigurationChanged;

        /// <summary>
        /// Инициализирует пустую конфигурацию (для сериализации: без встроенных типов).
        /// </summary>
        public Configuration()
        {
            this.Parameters = new List<Parameter>();
            this.ParameterTypes = new List<TypeBase>();
        }

        /// <summary>
        /// Инициализирует новую конфигурацию со встроенными типами параметров.
        /// </summary>
        /// <param name="title">Заголовок конфигурации.</param>
        public Configuration(string title)
            : this()
        {
            this.title = title;
            this.ParameterTypes.AddRange(new TypeBase[] { new IntegerType(), new FloatType(), new TimeType(), new ClockType(), new EnumType() });
        }

        /// <summary>
        /// Возвращает или устанавливает заголовок конфигурации.
        /// </summary>
        public string Title
        {
            get { return this.title; }
            set { this.title = value; this.OnConfigurationChanged(); }
        }

        /// <summary>
        /// Возвращает параметры конфигурации.
        /// </summary>
        public List<Parameter> Parameters { get; private set; }

        /// <summary>
        /// Возвращает типы параметров: сначала встроенные, затем пользовательские.
        /// </summary>
        public List<TypeBase> ParameterTypes { get; private set; }

        /// <summary>
        /// Возвращает или устанавливает ширину фоновой картинки схемы.
        /// </summary>
        public int WidthImageConfig
        {
            get { return this.widthImageConfig; }
            set { this.widthImageConfig = value; this.OnConfigurationChanged(); }
        }

        /// <summary>
        /// Возвращает или устанавливает высоту фоновой картинки схемы.
        /// </summary>
        public int HeightImageConfig
        {
            get { return this.heightImageConfig; }
            set { this.heightImageConfig = value; this.OnConfigurationChanged(); }
        }

        /// <summary>
        /// Возвращает или устанавливает фоновую картинку схемы.
        /// </summary>
        [XmlIgnore]
        public ImageBrush ImageConfiguration
        {
            get { return this.imageConfiguration; }
            set { this.imageConfiguration = value; this.OnConfigurationChanged(); }
        }

        /// <summary>
        /// Возвращает или устанавливает фоновую картинку в формате PNG (для сериализации).
        /// </summary>
        [XmlElement("ImageConfiguration")]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public byte[] ImageData
        {
            get
            {
                var bitmap = this.imageConfiguration?.ImageSource as BitmapSource;
                if (bitmap == null)
                {
                    return null;
                }

                var encoder = new PngBitmapEncoder();
                encoder.Frames.Add(BitmapFrame.Create(bitmap));
                using (var stream = new MemoryStream())
                {
                    encoder.Save(stream);
                    return stream.ToArray();
                }
            }

            set
            {
                if (value == null || value.Length == 0)
                {
                    this.ImageConfiguration = null;
                    return;
                }

                var bitmap = new BitmapImage();
                using (var stream = new MemoryStream(value))
                {
                    bitmap.BeginInit();
                    bitmap.CacheOption = BitmapCacheOption.OnLoad;
                    bitmap.StreamSource = stream;
                    bitmap.EndInit();
                }

                bitmap.Freeze();
                this.ImageConfiguration = new ImageBrush(bitmap);
            }
        }

        private void OnConfigurationChanged()
        {
            this.ConfigurationChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
