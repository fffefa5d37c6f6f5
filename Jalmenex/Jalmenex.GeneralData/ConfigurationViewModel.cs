/*
 * Wraps a Configuration so it can be edited. The Configuration setter turns each configuration
 * parameter into a ParameterViewModel in Parameters and copies its UserType entries into
 * ParameterTypes. From then on, the collection-change handlers push every add, remove or reset of
 * those two collections back into the configuration and raise modification. SetExportElements
 * fills ExportElements and PropertiesExport, and this should be done before the Configuration
 * setter, because the setter marks already-linked export properties using PropertiesExport as it
 * stands. AddNewParameter builds a parameter from an export property, DeleteParameter removes one
 * and frees its property, and value changes are written back to the matching export parameter.
 */
using System;
using System.Linq;
using System.Collections.ObjectModel;
using Jalmenex.GeneralData;
using Jalmenex.General;
using System.Collections.Specialized;
using System.Windows.Data;
using System.Windows.Media;
using System.Drawing;
using System.Windows.Media.Imaging;
using Jalmenex.GeneralData.Properties;
using System.IO;
using Jalmenex.Compiling.Export;
using System.Windows.Input;
using Jalmenex.Compiling;
using Jalmenex.GeneralData.Helpers;
using Jalmenex.GeneralData.Extensions;
using Jalmenex.ProgrammableRelay;
using System.Collections.Generic;
using System.ComponentModel;

namespace Jalmenex.GeneralData
{
    /// <summary>
    /// Класс содержит локальные настройки для работы с конфигурируемыми параметрами.
    /// </summary>
    public sealed class ConfigurationViewModel : BaseViewModel
    {
        /// <summary>
        /// Backing store for Configuration; stays null until the setter runs, while Title, the
        /// image properties and both collection handlers dereference it.
        /// </summary>
        private Configuration configuration;

        /// <summary>
        /// Starts as an empty list and is replaced wholesale by SetExportElements; parameter
        /// ValueChanged handlers search it when they run, so they always see the latest list.
        /// </summary>
        internal IList<ExportElement> ExportElements { get; private set; }
        public DeviceDescription DeviceDescription { get; set; }

        /// <summary>
        /// Возвращает или устанавливает текущую конфигурацию как ViewModel (Моделью представления).
        /// </summary>
        public Configuration Configuration
        {
            get { return this.configuration; }
            set
            {
                // A null value is stored but skips the rebuild, so Parameters and ParameterTypes
                // keep the contents from the previous configuration.
                this.configuration = value;
                if (value == null)
                    return;

                this.OnPropertyChanged(() => this.ImageConfiguration);
                this.OnPropertyChanged(() => this.WidthImageConfig);
                this.OnPropertyChanged(() => this.HeightImageConfig);

                // The handler is detached while refilling: otherwise Clear would raise Reset and
                // empty the new configuration's Parameters, and each Add would append the
                // parameter into configuration.Parameters a second time.
                this.Parameters.CollectionChanged -= Parameters_CollectionChanged;
                this.Parameters.Clear();
                configuration.Parameters.ForEach(param =>
                {
                    // Modified forwards edits to FireModified; ErrorChanged refreshes the default
                    // view only when it has a filter, so a filtered list re-evaluates which
                    // parameters it shows.
                    var model = new ParameterViewModel(param) { Modified = () => this.FireModified(), ErrorChanged = () =>
                    {
                        var view = CollectionViewSource.GetDefaultView(Parameters);
                        if (view != null && view.Filter != null)
                        {
                            view.Refresh();
                        }
                    }
                    };
                    this.Parameters.Add(model);

                    // Подписываем на обновление композитного типа, для обновления значения параметра по умолчанию.
                    ICompositeType compositeType = model.DefaultValue as ICompositeType;
                    if (compositeType != null)
                    {
                        compositeType.ValueChanged += (d, e) => model.UpdateDefaultValue();
                    }

                    compositeType = model.PreviousValue as ICompositeType;
                    if (compositeType != null)
                    {
                        compositeType.ValueChanged += (d, e) => model.UpdateValue();
                    }

                    // When the model parameter's value changes, the export parameter whose
                    // UniqueId equals IdExportParameter is found across all ExportElements and
                    // given the same value; if none matches, ArgumentNullException is thrown from
                    // the event.
                    param.ValueChanged += (d, e) =>
                        {
                            var finded = ExportElements.SelectMany(el => el.GetParameters(), (el, p) => p).FirstOrDefault(item => item.UniqueId == param.IdExportParameter);

                            if (finded == null) throw new ArgumentNullException("finded");

                            finded.Value = param.Value;
                        };
                });

                // Экспортируемые свойства, уже связанные с параметрами, недоступны для нового параметра.
                var used = from el in this.PropertiesExport
                           from cat in el.Categories
                           from pr in cat.Properties
                           where configuration.Parameters.Any(param => param.IdExportParameter == pr.UniqueId)
                           select pr;
                // Only properties currently in PropertiesExport are flagged, which is why export
                // elements need to be set before the configuration.
                foreach (PropertyViewModel item in used)
                {
                    item.IsUsed = true;
                }

                this.OnPropertyChanged(() => this.IsHelpParameters);
                this.OnPropertyChanged(() => this.IsHelpImageConfiguration);
                // Re-attached only after filling, so from here on user edits to Parameters are
                // mirrored into the configuration.
                this.Parameters.CollectionChanged += Parameters_CollectionChanged;


                // Clear with a predicate removes only UserType entries, keeping the built-in types
                // passed to the constructor; the handler is off, so neither the removal nor the
                // following adds reach the configuration.
                this.ParameterTypes.CollectionChanged -= ParameterTypes_CollectionChanged;
                this.ParameterTypes.Clear(item => item is UserType);
                configuration.ParameterTypes.ForEach(type =>
                {
                    if (type is UserType)
                    {
                        this.ParameterTypes.Add(type);
                    }
                });
                this.ParameterTypes.CollectionChanged += ParameterTypes_CollectionChanged;


                this.OnPropertyChanged(() => this.Title);
                
                // Changes reported by the configuration itself also count as modifications of the
                // view model.
                this.configuration.ConfigurationChanged += (d, e) => this.FireModified();
            }
        }

        /// <summary>
        /// Возвращает или устанавливает заголовок конфигурации.
        /// </summary>
        public string Title
        {
            // Reads straight through to the configuration, so a Configuration must have been set
            // first.
            get { return this.configuration.Title; }
            set
            {
                this.configuration.Title = value;
                this.OnPropertyChanged(() => this.Title);
            }
        }

        /// <summary>
        /// Возвращает или устанавливает ширину фона схемы.
        /// </summary>
        public int WidthImageConfig
        {
            get { return this.configuration.WidthImageConfig; }
            set
            {
                this.configuration.WidthImageConfig = value;
                this.OnPropertyChanged(() => this.WidthImageConfig);
            }
        }
        /// <summary>
        /// Возвращает или устанавливает высоту фона схемы.
        /// </summary>
        public int HeightImageConfig
        {
            get { return this.configuration.HeightImageConfig; }
            set
            {
                this.configuration.HeightImageConfig = value;
                this.OnPropertyChanged(() => this.HeightImageConfig);
            }
        }

        /// <summary>
        /// Возвращает или устанавливает фоновую картинку конфигурации.
        /// </summary>
        public ImageBrush ImageConfiguration
        {
            get { return this.configuration.ImageConfiguration; }
            set
            {
                this.configuration.ImageConfiguration = value;
                // IsHelpImageConfiguration depends on this value, so it is notified as well.
                this.OnPropertyChanged(() => this.IsHelpImageConfiguration);
                this.OnPropertyChanged(() => this.ImageConfiguration);
            }
        }

        /// <summary>
        /// Возвращает или устанавливает экспортируемые свойства для указанного устройства.
        /// </summary>
        public ObservableCollection<ExportElementViewModel> PropertiesExport { get; private set; }

        /// <summary>
        /// Возвращает флаг, указывающий на отсутствие картинки для конфигурации.
        /// </summary>
        public bool IsHelpImageConfiguration
        {
            // True while no background image is set; it drives a hint shown instead of the
            // picture.
            get { return this.ImageConfiguration == null; }
        }

        /// <summary>
        /// Проверяет количество параметров.
        /// </summary>
        public bool IsHelpParameters
        {
            get
            {
                // True for an empty parameter list; re-notified by the setter and after every
                // collection change.
                return this.Parameters.Count == 0;
            }
        }

        /// <summary>
        /// Возвращает или устанавливает коллекцию параметров в конфигурации.
        /// </summary>
        public ObservableCollection<ParameterViewModel> Parameters { get; set; }

        /// <summary>
        /// Возвращает или устанавливает множество типов данных.
        /// </summary>
        public ObservableCollection<TypeBase> ParameterTypes { get; private set; }

        /// <summary>
        /// Инициализирует текущий экземпляр класса <see cref="ConfigurationViewModel"/> по умолчанию.
        /// </summary>
        public ConfigurationViewModel(IList<TypeBase> types)
        {
            // Инициализируем коллекцию параметров в конфигурации.
            this.Parameters = new ObservableCollection<ParameterViewModel>();
            // Handlers are live from construction, but they dereference configuration, so the
            // collections should not be changed before Configuration is set.
            this.Parameters.CollectionChanged += Parameters_CollectionChanged;

            // Инициализируем типы параметров конфигурации.
            this.ParameterTypes = new ObservableCollection<TypeBase>(types);
            // Copying the types through the collection constructor raises no event, so these
            // initial types are not pushed into any configuration.
            this.ParameterTypes.CollectionChanged += ParameterTypes_CollectionChanged;

            this.PropertiesExport = new ObservableCollection<ExportElementViewModel>();
            this.ExportElements = new List<ExportElement>();
        }

        // Синхронизирует коллекцию типов.
        private void ParameterTypes_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Only UserType items are forwarded, so built-in types never enter
            // configuration.ParameterTypes; Replace and Move throw NotSupportedException.
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    foreach (UserType type in e.NewItems.OfType<UserType>())
                    {
                        this.configuration.ParameterTypes.Add(type);
                        // Each added user type also marks the view model modified whenever the
                        // type itself changes.
                        type.TypeChanged += (d, args) => this.FireModified();
                    }
                    break;
                case NotifyCollectionChangedAction.Remove:
                    foreach (UserType item in e.OldItems.OfType<UserType>())
                    {
                        this.configuration.ParameterTypes.Remove(item);
                    }
                    break;
                case NotifyCollectionChangedAction.Reset:
                    // Reset clears every type in the configuration, including user types.
                    this.configuration.ParameterTypes.Clear();
                    break;
                default:
                    throw new NotSupportedException("Действие над коллекцией параметров не поддерживается.");
            }

            // Reached for every supported action, so any sync counts as a modification.
            this.FireModified();
        }

        // Синхронизирует коллекцию параметров.
        private void Parameters_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    // Each added model contributes its wrapped Parameter and gets its Modified
                    // callback set here, replacing any earlier one; AddNewParameter relies on this
                    // step.
                    foreach (ParameterViewModel item in e.NewItems)
                    {
                        this.configuration.Parameters.Add(item.Parameter);
                        item.Modified = () => this.FireModified();
                    }
                    break;
                case NotifyCollectionChangedAction.Remove:
                    foreach (ParameterViewModel item in e.OldItems)
                    {
                        this.configuration.Parameters.Remove(item.Parameter);
                    }
                    break;
                case NotifyCollectionChangedAction.Reset:
                    this.configuration.Parameters.Clear();
                    break;
                default:
                    throw new NotSupportedException("Действие над коллекцией параметров не поддерживается.");
            }

            // Notified before FireModified so the hint flag reflects the new count.
            this.OnPropertyChanged(() => this.IsHelpParameters);
            this.FireModified();
        }

        /// <summary>
        /// Добавлеяет новый параметр.
        /// </summary>
        /// <param name="property">Экспортируемое свойство, связанное с новым параметром.</param>
        /// <returns>Возвращает созданный параметр.</returns>
        internal ParameterViewModel AddNewParameter(PropertyViewModel property)
        {
            // The identifier is computed from the current Parameters; the name passed to the
            // constructor is replaced at once by property.Name in the initializer.
            var parameter = new Jalmenex.GeneralData.Parameter("Без имени", ParameterViewModel.GetNextIdentificator(this.Parameters)) 
            { 
                IdExportParameter = property.UniqueId, 
                MinValue = property.Property.MinValue, 
                MaxValue = property.Property.MaxValue, 
                Value = property.DefaultValue,
                Name = property.Name,
                Group = property.Group,
                Category = property.Category,
                Description = property.Property.Description,
            };

            // Modified is not set here; it is assigned when the model is added to Parameters and
            // the collection handler runs.
            var model = new ParameterViewModel(parameter) { ErrorChanged = () =>
            {
                var view = CollectionViewSource.GetDefaultView(Parameters);
                if (view != null && view.Filter != null)
                {
                    view.Refresh();
                }
            }
            };
            // Here value changes go directly to the export property's Value, not through the
            // ExportElements lookup used by the Configuration setter.
            parameter.ValueChanged += (d, e) => property.Property.Value = parameter.Value;

            ICompositeType compositeType = model.DefaultValue as ICompositeType;
            if (compositeType != null)
            {
                compositeType.ValueChanged += (d, e) => model.UpdateDefaultValue();
            }

            compositeType = model.PreviousValue as ICompositeType;
            if (compositeType != null)
            {
                compositeType.ValueChanged += (d, e) => model.UpdateValue();
            }

            try
            {
                // A property with a value list gets a UserType: one with the same name (ordinal,
                // case-sensitive) is reused, or a new one is built from the key/value pairs and
                // added, which pushes it into the configuration through the type handler.
                if (property.Property.Values != null && property.Property.Values.Length > 0)
                {
                    TypeBase type = this.ParameterTypes.FirstOrDefault(item => string.Equals(item.Name, property.Property.Type, StringComparison.Ordinal));
                    if (type == null)
                    {
                        var dataType = new UserType()
                        {
                            UserValuePairs = property.Property.Values.Select(item => new ItemDictionary<string, string>() { Key = item.Key, Value = item.Value.ToString() }).ToArray()
                        };
                        dataType.Name = property.Property.Type;
                        type = dataType;
                        this.ParameterTypes.Add(type);
                    }
                    model.TypeParameter = type;

                    int index;
                    // A numeric default is read as an index into UserValuePairs: a default of 2
                    // selects the third pair and stores its Key; a non-numeric default leaves the
                    // model's default as it was.
                    if (int.TryParse(property.DefaultValue.ToString(), out index))
                    {
                        model.DefaultValue = ((UserType)type).UserValuePairs[index].Key;
                    }
                }
                else
                {
                    // Type.GetType resolves the type name; a null result throws
                    // NotSupportedException, which is not among the caught exceptions, so it
                    // leaves the method and no model is added.
                    Type t = Type.GetType(property.Property.Type);
                    if (t == null)
                    {
                        throw new NotSupportedException("Тип данных \"" + property.Property.Type + "\" не поддерживается.");
                    }

                    // int and long map to IntegerType, float to FloatType, TimeSpan to TimeType,
                    // ClockValue to ClockType and enums to EnumType; First throws if
                    // ParameterTypes holds no instance of that type, and other types leave
                    // TypeParameter unset.
                    if (t == typeof(int) || t == typeof(long))
                    {
                        model.TypeParameter = this.ParameterTypes.First(item => item.GetType() == typeof(IntegerType));
                    }
                    else if (t == typeof(float))
                    {
                        model.TypeParameter = this.ParameterTypes.First(item => item.GetType() == typeof(FloatType));
                    }
                    else if (t == typeof(TimeSpan))
                    {
                        model.TypeParameter = this.ParameterTypes.First(item => item.GetType() == typeof(TimeType));
                    }
                    else if (t == typeof(ClockValue))
                    {
                        model.TypeParameter = this.ParameterTypes.First(item => item.GetType() == typeof(ClockType));
                    }
                    else if (t.BaseType == typeof(Enum))
                    {
                        model.TypeParameter = this.ParameterTypes.First(item => item.GetType() == typeof(EnumType));
                    }

                    model.DefaultValue = property.DefaultValue;
                }
            }
            catch (ArgumentException) { }
            catch (TypeLoadException) { }
            catch (IOException) { }
            catch (System.Reflection.TargetInvocationException) { }

            // The caught exceptions are swallowed, so the model is still added with whatever type
            // and default were assigned before the failure; adding it syncs the Parameter into the
            // configuration and sets Modified.
            this.Parameters.Add(model);
            return model;
        }

        /// <summary>
        /// Удаляет параметр.
        /// </summary>
        /// <param name="parameter">Параметр для удаления.</param>
        internal void DeleteParameter(ParameterViewModel parameter)
        {
            // Null is rejected with an ArgumentException carrying a resource message.
            if (parameter == null) throw new ArgumentException(Resources.String1);

            // A parameter not in the collection is ignored; a successful removal goes through the
            // handler, which also removes it from the configuration.
            if (!this.Parameters.Remove(parameter))
                return;

            // Export properties linked by IdExportParameter are released so they can be chosen for
            // a new parameter again.
            var finded = from el in this.PropertiesExport
                         from cat in el.Categories
                         from pr in cat.Properties
                         where pr.UniqueId == parameter.Parameter.IdExportParameter
                         select pr;

            foreach (PropertyViewModel item in finded)
            {
                if (item != null)
                {
                    item.IsUsed = false;
                }
            }
        }

        /// <summary>
        /// Загружает фоновую картинку для конфигурации.
        /// </summary>
        /// <param name="file">Путь к файлу с изображением.</param>
        internal void LoadImageConfiguration(string file)
        {
            // The file is opened twice: BitmapImage supplies the brush for display and
            // System.Drawing reads the pixel size; new Uri needs an absolute path here.
            BitmapImage bitmap = new BitmapImage();
            bitmap.BeginInit();
            bitmap.UriSource = new Uri(file);
            bitmap.EndInit();
            this.ImageConfiguration = new ImageBrush(bitmap);
            using (System.Drawing.Image img = System.Drawing.Image.FromFile(file))
            {
                this.WidthImageConfig = img.Width;
                this.HeightImageConfig = img.Height;
            }
        }

        /// <summary>
        /// Загружает фоновую картинку из потока.
        /// </summary>
        /// <param name="stream">Поток, содержащий изображение.</param>
        internal void LoadImageConfiguration(Stream stream)
        {
            BitmapImage bitmap = new BitmapImage();
            bitmap.BeginInit();
            bitmap.StreamSource = stream;
            bitmap.EndInit();
            this.ImageConfiguration = new ImageBrush(bitmap);
            // BitmapImage has already read the stream, so it is rewound before System.Drawing
            // reads the size; the stream must be seekable and is not closed here.
            stream.Seek(0, SeekOrigin.Begin);
            using (System.Drawing.Image img = System.Drawing.Image.FromStream(stream))
            {
                this.WidthImageConfig = img.Width;
                this.HeightImageConfig = img.Height;
            }
        }

        /// <summary>
        /// Устанавливает коллекцию экспортируемых элементов.
        /// </summary>
        /// <param name="elements">Коллекция экспортируемых элементов.</param>
        internal void SetExportElements(IList<ExportElement> elements)
        {
            // Hidden elements (IsHiding) are left out of PropertiesExport but kept in
            // ExportElements, so their parameters can still receive values through the
            // ValueChanged lookup.
            if (this.PropertiesExport.Count > 0)
                this.PropertiesExport.Clear();

            this.ExportElements = elements;

            foreach (ExportElementViewModel element in elements.Where(item => !item.IsHiding).Select(item => new ExportElementViewModel(item)))
            {
                this.PropertiesExport.Add(element);
            }
        }

        /// <summary>
        /// Инициализирует параметры по умолчанию.
        /// </summary>
        internal void InitializeParameters()
        {
            // Each parameter's value is reset to its model's default; setting Value raises
            // ValueChanged, so linked export parameters are updated too.
            foreach (var item in this.Parameters)
            {
                item.Parameter.Value = item.DefaultValue;
            }
        }
    }
}
