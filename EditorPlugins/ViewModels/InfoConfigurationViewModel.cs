using System.Collections.Generic;
using System.Linq;
using Jalmenex.GeneralData;

namespace EditorPlugins.ViewModels
{
    /// <summary>
    /// Модель представления окна информации о конфигурации (только чтение).
    /// </summary>
    internal sealed class InfoConfigurationViewModel : BaseViewModel
    {
        /// <summary>
        /// Инициализирует модель по конфигурации.
        /// </summary>
        /// <param name="configuration">Конфигурация.</param>
        public InfoConfigurationViewModel(Configuration configuration)
        {
            // Values are copied once here, so later edits to the configuration do not show in this
            // window.
            this.Title = configuration.Title;
            this.ParametersCount = configuration.Parameters.Count;
            this.TypeNames = configuration.ParameterTypes.Select(item => item.Name).ToList();
            // Without a background image the text is "нет". With one it is width × height, e.g.
            // 800 and 600 give "800 × 600".
            this.ImageSize = configuration.ImageConfiguration == null
                ? "нет"
                : configuration.WidthImageConfig + " × " + configuration.HeightImageConfig;
        }

        /// <summary>
        /// Возвращает заголовок конфигурации.
        /// </summary>
        public string Title { get; }

        /// <summary>
        /// Возвращает количество параметров.
        /// </summary>
        public int ParametersCount { get; }

        /// <summary>
        /// Возвращает имена типов данных параметров.
        /// </summary>
        public List<string> TypeNames { get; }

        /// <summary>
        /// Возвращает размер фонового изображения или «нет».
        /// </summary>
        public string ImageSize { get; }
    }
}
