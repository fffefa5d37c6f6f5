/*
 * Main-window view model for configuring a programmable relay: it loads and saves project files,
 * filters the parameter list, manages the serial device and writes a compiled program to it. The
 * attached-property callback runs first; it hands over the view's canvas and builds an empty
 * configuration model, which OpenDocument, SaveDocument and the search filter all depend on. A
 * project file is a set of named sections (export elements, configuration, visual markers) that
 * OpenDocument reads into ViewModelConfig and the canvas, and SaveDocument writes back from them.
 * The device model is created on first read from the saved port settings and scans continuously,
 * and each scan result updates the current device and the connection icon. Writing a program
 * checks firmware versions, generates and compiles the program, pads and frames it, then writes it
 * on a background task while scanning is paused.
 */
namespace ConfiguratorPR.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using Jalmenex.GeneralData;

    /// <summary>
    /// Модель представления для главного окна приложения.
    /// </summary>
    public sealed class MainWindowViewModel : BaseViewModel
    {
        /// <summary>
        /// Флаг <see langword="true"/>, если проект был модифицирован.
        /// </summary>
        private bool isModified;

        /// <summary>
        /// Имя текущего файла проекта.
        /// </summary>
        private string fileProject;

        /// <summary>
        /// Canvas для конфигурирования реле.
        /// </summary>
        private CanvasConfiguration canvas;

        /// <summary>
        /// Значение прогресса записи программы.
        /// </summary>
        private decimal valueProgress;

        /// <summary>
        /// Флаг <see langword="true"/>, если идет запись программы.
        /// </summary>
        private bool isWritingProgram;

        /// <summary>
        /// Флаг отображения окна прогресса.
        /// </summary>
        private bool isProgressVisibled;

        /// <summary>
        /// Модель схемы программируемого реле.
        /// </summary>
        private DeviceViewModel deviceViewModel;

        /// <summary>
        /// Pack URI of the current connection icon; it stays null until the first scan completes
        /// and is then built from imageConnectedPath plus a file name.
        /// </summary>
        private string imageConnected;
        /// <summary>
        /// Base pack URI into the shared resource assembly; only a file name is appended to it.
        /// </summary>
        private const string imageConnectedPath = "pack://application:,,,/Jalmenex.GeneralData;component/Resources/";
        /// <summary>
        /// Setter notifies on every assignment, with no equality check.
        /// </summary>
        private ParameterViewModel visibledParameter;
        /// <summary>
        /// Created once in the constructor and refilled in place on each opening of the port
        /// settings, so bindings keep the same collection instance.
        /// </summary>
        private ObservableCollection<ComboBoxItem> portNames;
        /// <summary>
        /// The filter lambda reads this field on every evaluation, not a copy taken when the filter
        /// was built, so later evaluations of the same filter use the latest text.
        /// </summary>
        private string textFindParameter;
        private string filterResult;
        /// <summary>
        /// Each command field is created lazily on the first read of its property and reused
        /// afterwards, so every binding receives the same instance.
        /// </summary>
        private ICommand commandMinimize;

        private ICommand commandLoaded;
        private ICommand commandOpenedPortSettings;
        private ICommand commandClosedPortSettings;
        private ICommand commandWriteProgram;
        private ICommand commandResetAllParameters;

        /// <summary>
        /// Идентификатор присоединенного свойства <see cref="MainWindowViewModelProperty"/>.
        /// </summary>
        public static readonly DependencyProperty MainWindowViewModelProperty =
            DependencyProperty.RegisterAttached(
                "MainWindowViewModel",
                typeof(MainWindowViewModel),
                typeof(MainWindowViewModel), new FrameworkPropertyMetadata(null)
                {
                    PropertyChangedCallback = (d, e) =>
                    {
                        // Precondition: the property is set on a Views.MainWindow with a non-null
                        // view model, because both casts are dereferenced without checks.
                        var view = d as Views.MainWindow;
                        var viewModel = e.NewValue as MainWindowViewModel;
                        // OpenDocument and SaveDocument use this canvas reference, so they can
                        // only run after this callback has set it.
                        viewModel.canvas = view.canvasConfiguration;
                        var config = new Configuration(string.Empty);
                        // The Modified callback links edits made in the configuration model to
                        // IsModified, which in turn raises a Title change.
                        viewModel.ViewModelConfig = new ConfigurationViewModel(config.ParameterTypes)
                        {
                            Configuration = config,
                            Modified = () => viewModel.IsModified = true,
                        };
                    }
                });

        /// <summary>
        /// Получить строку поиска результата.
        /// </summary>
        public string FilterResult
        {
            get
            {
                return filterResult;
            }

            set
            {
                filterResult = value;
                // Raised on every assignment, even when the text is unchanged.
                OnPropertyChanged(() => FilterResult);
            }
        }

        /// <summary>
        /// Получить или установить размер панели по умолчанию.
        /// </summary>
        public double DefaultSizePanelParameters
        {
            get
            {
                // Clamps the stored size to a floor of 20: a stored 5 reads as 20, while a stored
                // 250 reads as 250.
                return System.Math.Max(20.0, Properties.Settings.Default.DefaultSizePanelParameters);
            }

            set
            {
                // Stores the raw value without clamping; it is written to storage only when
                // Settings.Default.Save is called, as in the ClosedView handler.
                Properties.Settings.Default.DefaultSizePanelParameters = value;
            }
        }

        /// <summary>
        /// Получить коллекцию найденных портов.
        /// </summary>
        public ObservableCollection<ComboBoxItem> PortNames
        {
            get
            {
                // Returns the same instance that OnOpenedPortSettings clears and fills, so bound
                // combo boxes see those changes.
                return portNames;
            }
        }

        /// <summary>
        /// Получить коллекцию скоростей канала связи.
        /// </summary>
        public List<ComboBoxItem> BaudRates
        {
            get
            {
                // Computed on each read rather than cached; the items come from the BaudRate enum
                // type. StopBitsSource, DataBitsSource and ParitySource below follow the same
                // pattern with their own enum types.
                return NativeMethods.GetComboBoxItems(typeof(BaudRate));
            }
        }

        /// <summary>
        /// Получить коллекцию количества стоп-битов.
        /// </summary>
        public List<ComboBoxItem> StopBitsSource
        {
            get
            {
                return NativeMethods.GetComboBoxItems(typeof(StopBits));
            }
        }

        /// <summary>
        /// Получить коллекцию количество бит данных.
        /// </summary>
        public List<ComboBoxItem> DataBitsSource
        {
            get
            {
                return NativeMethods.GetComboBoxItems(typeof(DataBits));
            }
        }

        /// <summary>
        /// Получить коллекцию битов четности.
        /// </summary>
        public List<ComboBoxItem> ParitySource
        {
            get
            {
                return NativeMethods.GetComboBoxItems(typeof(Parity));
            }
        }

        /// <summary>
        /// Получить или установить видимый параметр.
        /// </summary>
        public ParameterViewModel VisibledParameter
        {
            get
            {
                return visibledParameter;
            }

            set
            {
                visibledParameter = value;
                OnPropertyChanged(() => VisibledParameter);
            }
        }

        /// <summary>
        /// Строка представляющая ссылку на изображение подключения.
        /// </summary>
        public string ImageConnected
        {
            get
            {
                return imageConnected;
            }

            set
            {
                // Ordinal comparison suppresses repeated notifications: two consecutive scan
                // results of code 0 both produce the same icon path, and the second one raises no
                // PropertyChanged.
                if (string.Equals(imageConnected, value, System.StringComparison.Ordinal))
                {
                    return;
                }

                imageConnected = value;
                OnPropertyChanged(() => ImageConnected);
            }
        }

        /// <summary>
        /// Получить модель устройства программируемого реле.
        /// </summary>
        public DeviceViewModel DeviceViewModel
        {
            get
            {
                // The field stays null until this getter runs; the first read creates the model,
                // restores the port settings, subscribes to scan results and starts scanning.
                if (deviceViewModel == null)
                {
                    deviceViewModel = new DeviceViewModel();

                    deviceViewModel.PortName = Properties.Settings.Default.PortName;
                    // Settings keep these values as ints; Enum.ToObject converts any int,
                    // including one the enum does not define.
                    deviceViewModel.BaudRate = (BaudRate)System.Enum.ToObject(typeof(BaudRate), Properties.Settings.Default.BaudRate);
                    deviceViewModel.DataBits = (DataBits)System.Enum.ToObject(typeof(DataBits), Properties.Settings.Default.DataBits);
                    deviceViewModel.Parity = (Parity)System.Enum.ToObject(typeof(Parity), Properties.Settings.Default.Parity);
                    deviceViewModel.StopBits = (StopBits)System.Enum.ToObject(typeof(StopBits), Properties.Settings.Default.StopBits);

                    // Settings are applied before scanning starts, so scanning begins with the
                    // restored port parameters already set.
                    deviceViewModel.AplySettings();

                    // The handler is attached before StartScanning so the first completion is not
                    // missed.
                    deviceViewModel.Device.ScanningCompleted += (s, e) =>
                    {
                        // Code 0 takes the device from Device.Dev.Value and shows its name. Codes
                        // 1 and 2 both clear the current device and show a placeholder name, and
                        // differ only in the icon file. Any other code leaves everything
                        // unchanged.
                        switch (e.Arg1)
                        {
                            case 0:
                                deviceViewModel.SetCurrentDevice(deviceViewModel.Device.Dev.Value);
                                deviceViewModel.Name = deviceViewModel.Current.Name;
                                ImageConnected = imageConnectedPath + "02.png";
                                break;
                            case 1:
                                deviceViewModel.SetCurrentDevice(null);
                                deviceViewModel.Name = "< не определен >";
                                ImageConnected = imageConnectedPath + "50.png";
                                break;
                            case 2:
                                deviceViewModel.SetCurrentDevice(null);
                                deviceViewModel.Name = "< не определен >";
                                ImageConnected = imageConnectedPath + "02.png";
                                break;

                            default:
                                break;
                        }
                    };

                    deviceViewModel.Device.StartScanning();
                }

                return deviceViewModel;
            }
        }

        /// <summary>
        /// Получить или установить значение флага отображения окна прогресса.
        /// </summary>
        public bool IsProgressVisibled
        {
            get
            {
                return isProgressVisibled;
            }

            set
            {
                // Also assigned from the continuation of the write task in OnWriteProgram, not
                // only from command handlers.
                isProgressVisibled = value;
                OnPropertyChanged(() => IsProgressVisibled);
            }
        }

        /// <summary>
        /// Получить или установить значение прогресса.
        /// </summary>
        public decimal ValueProgress
        {
            get
            {
                return valueProgress;
            }

            set
            {
                // Updated through the progress callback that OnWriteProgram passes to
                // WriteProgram, which runs inside the background task.
                valueProgress = value;
                OnPropertyChanged(() => ValueProgress);
            }
        }

        /// <summary>
        /// Получить путь к файлу проекта.
        /// </summary>
        internal string FileProject
        {
            get
            {
                return fileProject;
            }

            set
            {
                fileProject = value;
                // Raises Title rather than FileProject, because the window caption is what depends
                // on this value; Title itself is read from Configuration.Title, not from the path.
                OnPropertyChanged(() => Title);
            }
        }

        /// <summary>
        /// Получить модель представления конфигурирования программирумого реле.
        /// </summary>
        public ConfigurationViewModel ViewModelConfig
        {
            // Assigned only in the attached-property callback and null before it runs, which is
            // why Title and CommandResetAllParameters test it for null.
            get; private set;
        }

        /// <summary>
        /// Получить заголовок окна.
        /// </summary>
        public string Title
        {
            get
            {
                // Title is empty until both the model and its Configuration exist. OpenDocument
                // clears Configuration before reading sections, so the caption is empty until the
                // configuration section or the fallback restores it.
                if (ViewModelConfig == null || ViewModelConfig.Configuration == null)
                {
                    return string.Empty;
                }

                return ViewModelConfig.Configuration.Title;
            }
        }

        /// <summary>
        /// Получить или установить значение флага, указывающее, была ли модифицирована проект.
        /// </summary>
        public bool IsModified
        {
            get
            {
                return isModified;
            }

            set
            {
                isModified = value;
                // Only a Title change is raised; no notification is raised for IsModified itself.
                OnPropertyChanged(() => Title);
            }
        }

        /// <summary>
        /// Получить или установить искомый параметр.
        /// </summary>
        public string TextFindParameter
        {
            get
            {
                return textFindParameter;
            }

            set
            {
                // The default view is shared by every control bound to Parameters through it, so
                // this filter hides items in all of them. ViewModelConfig must already be set when
                // search text is assigned.
                var collectionView = System.Windows.Data.CollectionViewSource.GetDefaultView(ViewModelConfig.Parameters);
                // The field is updated before the filter is built, because the lambda reads the
                // field when it runs.
                textFindParameter = value;
                OnPropertyChanged(() => TextFindParameter);

                // Если искомый параметр - пустая строка, удаляем фильтрацию
                if (string.IsNullOrWhiteSpace(value))
                {
                    // Whitespace-only text counts as empty, so "   " removes the filter. The null
                    // check avoids assigning Filter, which makes the view refresh, when no filter
                    // is set.
                    if (collectionView.Filter != null)
                    {
                        collectionView.Filter = null;
                    }

                    FilterResult = string.Empty;
                    return;
                }

                // Both counters are captured by the lambda: count grows by one for each item the
                // view evaluates, and finded grows by one for each match.
                int count = 0;
                int finded = 0;
                collectionView.Filter = obj =>
                    {
                        count++;
                        var item = obj as ParameterViewModel;
                        // An item matches if the text occurs, ignoring case, in the parameter name
                        // or in the title of its linked visual object. For example, "temp" matches
                        // a name "Temperature 1" or a marker titled "Temp sensor". Each item is
                        // assumed to be a ParameterViewModel.
                        var contains = item.Parameter.Name.IndexOf(textFindParameter, System.StringComparison.CurrentCultureIgnoreCase) >= 0 ||
                                       (item.VisualObject != null && !string.IsNullOrEmpty(item.VisualObject.Title) && item.VisualObject.Title.IndexOf(textFindParameter, System.StringComparison.CurrentCultureIgnoreCase) >= 0);

                        if (contains)
                        {
                            finded++;
                        }

                        return contains;
                    };

                // The counters are read right after the filter is assigned, so they hold the
                // evaluations that ran during that assignment; 40 items examined with 3 matches
                // produce the values 3 and 40.
                FilterResult = string.Format("Найдено {0} из {1}", finded, count);
            }
        }

        /// <summary>
        /// Получить команду на сброс параметров к значениям по умолчанию.
        /// </summary>
        public ICommand CommandResetAllParameters
        {
            get
            {
                // CanExecute is false until the configuration model exists; ResetAllParameters
                // repeats the same check.
                return commandResetAllParameters ??
                    (commandResetAllParameters = new BaseCommand(() => ResetAllParameters(), () => ViewModelConfig != null));
            }
        }

        /// <summary>
        /// Получить команду на запись программы в устройство программируемого реле.
        /// </summary>
        public ICommand CommandWriteProgram
        {
            get
            {
                // isWritingProgram is a plain field, so the button's enabled state changes only
                // when OnWriteProgram calls CommandManager.InvalidateRequerySuggested after
                // changing the flag.
                return commandWriteProgram ??
                    (commandWriteProgram = new BaseCommand(() => OnWriteProgram(), () => !isWritingProgram));
            }
        }

        /// <summary>
        /// Получить команду закрытия настроек порта.
        /// </summary>
        public ICommand CommandClosedPortSettings
        {
            get
            {
                // Removes the OpeningSerialPort handler that CommandOpenedPortSettings adds. Each
                // open adds it once and each close removes it once, so the two commands are
                // expected to alternate.
                return commandClosedPortSettings ??
                    (commandClosedPortSettings = new BaseCommand(() => OnClosedPortSettings()));
            }
        }

        /// <summary>
        /// Получить команду показа настроек порта.
        /// </summary>
        public ICommand CommandOpenedPortSettings
        {
            get
            {
                return commandOpenedPortSettings ??
                    (commandOpenedPortSettings = new BaseCommand(() => OnOpenedPortSettings()));
            }
        }

        /// <summary>
        /// Получить команду загрузки окна.
        /// </summary>
        public ICommand CommandLoaded
        {
            get
            {
                // On load, the project named in the settings is opened from the Configurations
                // folder.
                return commandLoaded ??
                    (commandLoaded = new BaseCommand(() => OnLoaded()));
            }
        }

        /// <summary>
        /// Получить команду свертывания окна.
        /// </summary>
        public ICommand CommandMinimize
        {
            get
            {
                // Minimizes Application.Current.MainWindow, not whichever element this model is
                // attached to.
                return commandMinimize ??
                    (commandMinimize = new BaseCommand(() => Application.Current.MainWindow.WindowState = WindowState.Minimized));
            }
        }

        /// <summary>
        /// Возвращает значение присоединенного свойства <see cref="MainWindowViewModelProperty"/> для элемента <paramref name="obj"/>.
        /// </summary>
        /// <param name="obj">Элемент для которого необходимо получить <see cref="MainWindowViewModelProperty"/>.</param>
        /// <returns>Значение <see cref="MainWindowViewModelProperty"/> присоединенного к элементу <paramref name="obj"/>.</returns>
        public static MainWindowViewModel GetMainWindowViewModel(DependencyObject obj)
        {
            return (MainWindowViewModel)obj.GetValue(MainWindowViewModelProperty);
        }

        /// <summary>
        /// Устанавливает значение <paramref name="value"/> присоединенного свойства <see cref="MainWindowViewModelProperty"/> элементу <paramref name="obj"/>.
        /// </summary>
        /// <param name="obj">Элемент для которого необходимо установить свойство <see cref="MainWindowViewModelProperty"/>.</param>
        public static void SetMainWindowViewModel(DependencyObject obj, MainWindowViewModel value)
        {
            obj.SetValue(MainWindowViewModelProperty, value);
        }

        /// <summary>
        /// Инициализирует эеземпляр объекта <see cref="MainWindowViewModel"/>.
        /// </summary>
        public MainWindowViewModel()
        {
            // Created here so PortNames is never null for bindings.
            this.portNames = new ObservableCollection<ComboBoxItem>();

            // Обработка закрытия главной формы приложения
            EventHandler<ClosingWindowEventArgs> handler = null;
            // The handler removes itself first, so the later closing request triggered by
            // CloseView is not cancelled again.
            handler = (s, e) =>
                {
                    ClosingView -= handler;
                    // Fades opacity to 0 over 0.6 s; an AccelerationRatio of 1.0 keeps the fade
                    // speeding up for its whole duration.
                    var animation = new System.Windows.Media.Animation.DoubleAnimation(0, TimeSpan.FromSeconds(0.6))
                    {
                        AccelerationRatio = 1.0
                    };

                    animation.Completed += (d, e2) =>
                    {
                        CloseView();
                    };

                    Application.Current.MainWindow.BeginAnimation(UIElement.OpacityProperty, animation);
                    // Cancels this first close request so the fade can run; the window closes
                    // through CloseView when the animation completes.
                    e.Cancel = true;
                };

            ClosingView += handler;

            // Settings are persisted and the device is closed only if the device model was ever
            // created. The enums are cast back to int, mirroring the reads in the DeviceViewModel
            // getter.
            ClosedView += (d, e) =>
                {
                    if (deviceViewModel != null)
                    {
                        Properties.Settings.Default.PortName = deviceViewModel.PortName;
                        Properties.Settings.Default.BaudRate = (int)deviceViewModel.BaudRate;
                        Properties.Settings.Default.DataBits = (int)deviceViewModel.DataBits;
                        Properties.Settings.Default.Parity = (int)deviceViewModel.Parity;
                        Properties.Settings.Default.StopBits = (int)deviceViewModel.StopBits;
                        // Save writes every user setting, including a DefaultSizePanelParameters
                        // value set earlier in the session.
                        Properties.Settings.Default.Save();

                        deviceViewModel.CloseDevice();
                    }
                };
        }

        /// <summary>
        /// Обработка команду показа настроек порта.
        /// </summary>
        private void OnOpenedPortSettings()
        {
            // The port list is rebuilt on each opening: it is cleared, filled by Device.ScanPort
            // into an ArrayList, and each entry is wrapped in a ComboBoxItem with the raw entry as
            // Content.
            portNames.Clear();
            var list = new System.Collections.ArrayList();
            Device.ScanPort(list);

            var items = list.ToArray().Select((item) => new ComboBoxItem() { Content = item });

            foreach (var item in items)
            {
                PortNames.Add(item);
            }

            deviceViewModel.UpdatePortName();
            // While the settings are open, every opening of the serial port re-applies any
            // modified settings; OnClosedPortSettings removes this handler.
            DeviceViewModel.Device.OpeningSerialPort += Device_OpeningSerialPort;
        }

        /// <summary>
        /// Обработка открытия последовательного порта.
        /// </summary>
        /// <param name="sender">Источник события.</param>
        /// <param name="e">Данные о событиии.</param>
        private void Device_OpeningSerialPort(object sender, System.EventArgs e)
        {
            // Settings are re-applied only when the device model reports them as modified.
            if (!DeviceViewModel.IsModified)
            {
                return;
            }

            DeviceViewModel.AplySettings();
        }

        /// <summary>
        /// Обработка закрытия настроек порта.
        /// </summary>
        private void OnClosedPortSettings()
        {
            // The handler is removed first so no further port openings apply settings, and then
            // pending changes are applied once.
            DeviceViewModel.Device.OpeningSerialPort -= Device_OpeningSerialPort;
            if (DeviceViewModel.IsModified)
            {
                DeviceViewModel.AplySettings();
            }
        }

        /// <summary>
        /// Обработка загрузки окна
        /// </summary>
        private void OnLoaded()
        {
            // The path is built as <base directory>\Configurations\<value of the "file" setting>;
            // for example, a setting "default.owle" gives Configurations\default.owle under the
            // application folder.
            OpenDocument(System.IO.Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "Configurations\\" + (string)Properties.Settings.Default["file"]));
        }

        /// <summary>
        /// Обработка создания нового проекта.
        /// </summary>
        private void OnNewDocument()
        {
            // Writes the fields directly, bypassing the setters, so no Title change is raised.
            fileProject = null;
            isModified = false;
        }

        /// <summary>
        /// Проверяет, было ли проект изменен и предлагает его сохранить.
        /// </summary>
        /// <param name="canceled">Значение <see langword="true"/> если показать кнопку отмены, в противном случае <see langword="false"/>.</param>
        /// <returns>Значение <see langword="true"/> если можно продолжить выполнение операции, в противном случае <see langword="false"/>.</returns>
        private bool CheckIsModifiedAndSave(bool canceled)
        {
            // An unmodified project lets the caller continue without a prompt.
            if (!IsModified)
            {
                return true;
            }

            // The Cancel button is offered only when canceled is true.
            var result = MessageBoxEx.Show(
                Properties.Resources.String8,
                Properties.Resources.AppTitle,
                canceled ? MessageBoxButton.YesNoCancel : MessageBoxButton.YesNo,
                 MessageBoxImage.Asterisk);

            if (result == MessageBoxResult.Yes)
            {
                // The save's own result is returned, so a failed or abandoned save also stops the
                // caller.
                return SaveDocument();
            }

            // No discards the changes by clearing the flag and returns true. Cancel keeps the flag
            // and returns false. Yes with a successful save also returns true.
            if (result != MessageBoxResult.Cancel)
            {
                IsModified = false;
            }

            return result != MessageBoxResult.Cancel;
        }

        /// <summary>
        /// Откывает проект.
        /// </summary>
        /// <param name="file">Путь к файлу проекта.</param>
        private void OpenDocument(string file)
        {
            using (new WaitCursor(Application.Current.MainWindow))
            {
                try
                {
                    using (var manager = new SerializationManager(typeof(Configuration)))
                    {
                        // Loading happens before anything is cleared, so if LoadFromFile throws,
                        // the catch blocks run while the current configuration and canvas are
                        // still intact.
                        manager.LoadFromFile(file);
                        // Old state is cleared before sections are applied so nothing from the
                        // previous project survives.
                        ViewModelConfig.Configuration = null;
                        canvas.Reset();
                        // Sections are handled in stored order. SaveDocument writes
                        // ExportElements, then Configuration, then Visuals, so when such a file is
                        // loaded the markers are linked after the configuration has been assigned.
                        manager.Sections.ForEach(section =>
                            {
                                switch (section.Name)
                                {
                                    case "ExportElements":
                                        // Экспортируемые элементы
                                        ViewModelConfig.SetExportElements(section.DeserializeDataAsBinary<List<Jalmenex.Compiling.Export.ExportElement>>());
                                        break;
                                    case "Configuration":
                                        // Конфигурация программируемого реле
                                        ViewModelConfig.Configuration = section.Object as Configuration;
                                        break;
                                    case "Visuals":
                                        // Визуализация
                                        var markers = section.DeserializeDataAsBinary<List<Marker>>();

                                        markers.ForEach(item =>
                                            {
                                                // Loaded markers are read-only and are positioned on
                                                // the canvas from their saved Location through
                                                // Canvas.Left and Canvas.Top.
                                                item.IsReadOnlyMode = true;
                                                item.SetValue(Canvas.LeftProperty, item.Location.X);
                                                item.SetValue(Canvas.TopProperty, item.Location.Y);
                                                canvas.Children.Add(item);
                                            });

                                        if (markers.Count > 0)
                                        {
                                            // Each parameter is linked to the first marker whose
                                            // ExistParameter accepts its Id, or to null, and is
                                            // added to that marker's Parameters. If parameters 5
                                            // and 7 are both claimed by marker A, both link to A
                                            // and A.Parameters gains both.
                                            foreach (var parameter in ViewModelConfig.Parameters)
                                            {
                                                parameter.VisualObject = markers.FirstOrDefault((visual) => visual.ExistParameter(parameter.Id));
                                                if (parameter.VisualObject != null)
                                                {
                                                    parameter.VisualObject.Parameters.Add(parameter);
                                                }
                                            }
                                        }

                                        break;

                                    // Sections with unknown names are ignored.
                                    default:
                                        break;
                                }
                            });

                        // Если конфигурация не найдена, то создаем свою
                        if (ViewModelConfig.Configuration == null)
                        {
                            // Covers a file with no Configuration section, or one whose object is
                            // not a Configuration, in which case the as cast yields null.
                            ViewModelConfig.Configuration = new Configuration(string.Empty);
                        }

                        // The path and the cleared flag are set only after a successful load;
                        // FileProject's setter raises the Title change.
                        FileProject = file;
                        IsModified = false;
                    }
                }
                catch (System.InvalidOperationException ex)
                {
                    // An InvalidOperationException shows its own message, and a
                    // SerializationException shows a fixed format message; any other exception
                    // propagates to the caller.
                    MessageBoxEx.Show(
                        ex.Message,
                        Properties.Resources.AppTitle,
                        MessageBoxButton.OK,
                        MessageBoxImage.Warning);
                }
                catch (System.Runtime.Serialization.SerializationException)
                {
                    MessageBoxEx.Show(
                        "Неверный формат данных.",
                        Properties.Resources.AppTitle,
                        MessageBoxButton.OK,
                        MessageBoxImage.Warning);
                }
            }
        }

        /// <summary>
        /// Обработка сохранения документа.
        /// </summary>
        private void OnSave()
        {
            // Thin wrappers whose save result is discarded.
            this.SaveDocument();
        }

        /// <summary>
        /// Обработка сохранения документа как.
        /// </summary>
        private void OnSaveAsDocument()
        {
            this.SaveDocument(true);
        }

        /// <summary>
        /// Сохранить текущий проект в файл проекта.
        /// </summary>
        /// <param name="saveAs">Сохранить проект как.</param>
        /// <returns>Значение <see langword="true"/> если сохранение успешно, в противном случае — <see langword="false"/>.</returns>
        private bool SaveDocument(bool saveAs = false)
        {
            // Validation comes first: the names of parameters with a non-empty Error are
            // collected. If there are any, they are joined with "<LineBreak/> - " (A and B become
            // "A<LineBreak/> - B") and shown, nothing is written, and false is returned.
            var items = from item in ViewModelConfig.Parameters
                        where !string.IsNullOrEmpty(item.Error)
                        select item.Parameter.Name;
            if (items.Count() > 0)
            {
                var line = string.Join("<LineBreak/> - ", items);

                MessageBoxEx.Show(
                    string.Format(Properties.Resources.String3, line),
                    Properties.Resources.AppTitle,
                    MessageBoxButton.OK,
                    MessageBoxImage.Exclamation);
                return false;
            }

            // Получение имени файла проекта
            // По умолчанию ранее выбранное имя
            var file = fileProject;

            if (saveAs || string.IsNullOrEmpty(fileProject))
            {
                // Если флаг сохранения или отсутствия имени проекта, то вызываем закачку сохранения проекта
                var d = new Microsoft.Win32.SaveFileDialog();
                // FilterIndex is 1-based, so 1 preselects the *.owle entry.
                d.Filter = "Файлы проектов (*.owle)|*.owle|Все файлы (*.*)|*.*";
                d.FilterIndex = 1;
                d.OverwritePrompt = true;
                d.Title = "Выберите файл для сохранения проекта...";

                // ShowDialog returns bool?; GetValueOrDefault treats null as false, so closing the
                // dialog counts as a cancel.
                if (!d.ShowDialog(Application.Current.MainWindow).GetValueOrDefault())
                {
                    return false;
                }

                file = d.FileName;
            }

            if (string.IsNullOrEmpty(file))
            {
                return false;
            }

            using (new WaitCursor(Application.Current.MainWindow))
            {
                try
                {
                    using (var manager = new SerializationManager(typeof(Configuration), typeof(Jalmenex.General.ClockValue)))
                    {
                        // Экспортируемые элементы
                        var section = new Section("ExportElements");
                        // Export elements are copied into a List before binary serialization and
                        // added as the first section.
                        section.SerializeDataAsBinary(new List<Jalmenex.Compiling.Export.ExportElement>(ViewModelConfig.ExportElements));
                        manager.Sections.Add(section);

                        // Конфигурация программируемого реле
                        manager.Sections.Add(new Section("Configuration", ViewModelConfig.Configuration));

                        // Визуализация
                        var visuals = from item in canvas.Children.OfType<Marker>()
                                      select item;

                        // The Visuals section is written only when the canvas holds at least one
                        // Marker; on load, a file without it leaves the reset canvas empty.
                        if (visuals.Count() > 0)
                        {
                            section = new Section("Visuals");
                            section.SerializeDataAsBinary(new List<Marker>(visuals));
                            manager.Sections.Add(section);
                        }

                        // Сохранение документа
                        manager.SaveToFile(file);
                        // The field is assigned directly, but IsModified = false raises a Title
                        // change right after it.
                        fileProject = file;
                        IsModified = false;

                        return true;
                    }
                }
                catch (System.InvalidOperationException ex)
                {
                    // Если экспортируемые элементы некорректны, то сообщаем об ошибке
                    MessageBoxEx.Show(
                        ex.Message,
                        Properties.Resources.AppTitle,
                        MessageBoxButton.OK,
                        MessageBoxImage.Warning);
                }
                catch (System.Runtime.Serialization.SerializationException ex)
                {
                    // Both failures show the message and fall through to return false, leaving
                    // fileProject and IsModified unchanged.
                    MessageBoxEx.Show(
                        ex.Message,
                        Properties.Resources.AppTitle,
                        MessageBoxButton.OK,
                        MessageBoxImage.Warning);
                }
            }

            return false;
        }

        /// <summary>
        /// Обработка открытия настроек порта.
        /// </summary>
        private void OnPortSetings()
        {
            // StopScanning is given a callback that starts scanning again.
            this.DeviceViewModel.Device.StopScanning(() => this.DeviceViewModel.Device.StartScanning());
        }

        /// <summary>
        /// Обработка записи программы.
        /// </summary>
        private void OnWriteProgram()
        {
            // Current is set only by a scan result of code 0, so a write requires a detected
            // device.
            if (this.DeviceViewModel.Current == null)
            {
                MessageBoxEx.Show(
                        Application.Current.MainWindow,
                        Jalmenex.GeneralData.Properties.Resources.String30,
                        Properties.Resources.AppTitle,
                        MessageBoxButton.OK,
                        MessageBoxImage.Warning);
                return;
            }

            // Флаг ображает ли пользователь внимание, что прошивка устройства отличается от той, которая используется в текущей схеме
            bool asked = false;
            // The loader-version adjustment and the schema lookup below use the object returned by
            // Clone(); the generator further down uses Current.
            var clone = this.DeviceViewModel.Current.Clone();

            try
            {
                VersionSchema versionSchema = null;

                try
                {
                    // Leading V or v is stripped and the version is split on '.' or ',': "V2.1"
                    // becomes ["2", "1"].
                    var version = this.DeviceViewModel.Device.Ver.Value.TrimStart('V', 'v');

                    var items = version.Split(new char[] { '.', ',' });

                    // Only for loader version 0xDE88 with a firmware major version of 2 or higher
                    // does the lookup value change, to 0xDC88. "V2.1" switches and "V1.9" does
                    // not.
                    if (clone.LoaderDeviceVersion == 0xDE88)
                    {
                        if (items.Length > 0 && uint.Parse(items[0]) >= 2)
                        {
                            clone.LoaderDeviceVersion = 0xDC88;
                        }
                    }

                    // Each map Id is parsed as hexadecimal and compared with the loader version;
                    // an Id of "1A2B" matches 0x1A2B. A missing entry raises
                    // ProgrammableRelayException, which the catch below shows before returning.
                    versionSchema = this.DeviceViewModel.MapVersions.Find((item) =>
                        {
                            ushort value = ushort.Parse(item.Id, System.Globalization.NumberStyles.HexNumber);
                            return value == clone.LoaderDeviceVersion;
                        });

                    if (versionSchema == null)
                    {
                        throw new Jalmenex.ProgrammableRelay.ProgrammableRelayException(Jalmenex.GeneralData.Properties.Resources.String23);
                    }

                    var itemsFromSchema = versionSchema.Version.Split(new char[] { '.', ',' });

                    // Major and minor parts are compared as numbers, so "2.01" equals "2.1" while
                    // "2.1" against "2.3" prompts. No ends the write, and Yes sets asked. A
                    // FormatException from uint.Parse passes through the bare rethrow to the outer
                    // catch, which shows its message.
                    if (uint.Parse(items[0]) != uint.Parse(itemsFromSchema[0]) ||
                        uint.Parse(items[1]) != uint.Parse(itemsFromSchema[1]))
                    {
                        var result = MessageBoxEx.Show(
                            Application.Current.MainWindow,
                            string.Format(Jalmenex.GeneralData.Properties.Resources.String24, versionSchema.Version),
                            Properties.Resources.AppTitle,
                            MessageBoxButton.YesNo,
                            MessageBoxImage.Exclamation);

                        if (result == MessageBoxResult.No)
                        {
                            return;
                        }

                        asked = true;
                    }
                }
                catch (Jalmenex.ProgrammableRelay.ProgrammableRelayException ex)
                {
                    MessageBoxEx.Show(
                        ex.Message,
                        Properties.Resources.AppTitle,
                        MessageBoxButton.OK,
                        MessageBoxImage.Exclamation);
                    return;
                }
                catch (System.NotSupportedException ex)
                {
                    MessageBoxEx.Show(
                        ex.Message,
                        Properties.Resources.AppTitle,
                        MessageBoxButton.OK,
                        MessageBoxImage.Exclamation);
                    return;
                }
                catch
                {
                    throw;
                }

                // The generator is built from Current and its Architecture.
                var generator = new Jalmenex.ProgrammableRelay.Generator(
                    this.DeviceViewModel.Current,
                    this.DeviceViewModel.Current.Architecture);

                using (var stream = new System.IO.MemoryStream())
                {
                    var program = generator.CreateProgram();

                    var compiler = new Jalmenex.Compiling.Compiler(program, null);
                    // The export elements are passed as IBuilder instances and compiled into the
                    // memory stream.
                    compiler.Compiling(this.ViewModelConfig.ExportElements.Cast<Jalmenex.Compiling.IBuilder>().ToList(), stream);

                    var framesStream = new System.IO.MemoryStream();
                    var iteratorFrames = new Jalmenex.ProgrammableRelay.Frames();

                    // The image is padded with 0xFF to a non-zero multiple of 8: 13 bytes become
                    // 16, 16 stays 16, and 0 becomes 8.
                    while (stream.Length == 0 || stream.Length % 8 != 0)
                    {
                        stream.WriteByte(0xFF);
                    }

                    // GetBuffer can return more bytes than were written, so the real length is
                    // passed explicitly.
                    iteratorFrames.MakeFrames(this.DeviceViewModel.Current, stream.GetBuffer(), (int)stream.Length, new System.IO.BinaryWriter(framesStream));

                    // Необходимо обновить прошивку устройства
                    if (asked)
                    {
                        // After a confirmed version mismatch, the frames are built but never
                        // written; the user is told to update the firmware instead.
                        MessageBoxEx.Show("Необходимо обновить внутреннее ПО устройства.", Properties.Resources.AppTitle, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                        return;
                    }

                    this.DeviceViewModel.Device.StopScanning(() => 
                    {
                        // The write runs inside the StopScanning callback, so scanning is stopped
                        // before the port is used. The flag and the requery disable
                        // CommandWriteProgram before the task starts.
                        string error = null;

                        // Устанавливаем признак, что идет запись программы
                        isWritingProgram = true;

                        // UpdateCommandManager
                        CommandManager.InvalidateRequerySuggested();

                        // Показываем прогресс
                        IsProgressVisibled = true;
                        // Writing the frames left the position at the end; it is rewound so
                        // WriteProgram reads from the first byte.
                        if (framesStream.Position != 0)
                        {
                            framesStream.Position = 0;
                        }

                        // Обнуление прогресса
                        this.ValueProgress = 0;

                        // Запускаем процесс записи программы
                        System.Threading.Tasks.Task.Factory.StartNew(
                            () => this.DeviceViewModel.WriteProgram(framesStream, out error, (progress) => this.ValueProgress = progress)).ContinueWith(
                            (task) =>
                            {
                                // The continuation disposes the frame stream, waits 1 s, hides the
                                // progress window and reports any failure through the dispatcher.
                                // It then waits another 4 s before it restarts scanning, clears
                                // the flag and requeries commands. The sleeps block the thread
                                // that runs the continuation.
                                framesStream.Dispose();
                                System.Threading.Thread.Sleep(1000);
                                IsProgressVisibled = false;
                                // IsFaulted is tested first because reading Result on a faulted
                                // task throws. A fault shows the inner exception's message, and a
                                // false result shows the error text returned by WriteProgram.
                                if (task.IsFaulted || !task.Result)
                                {
                                    string message = task.IsFaulted ? task.Exception.InnerException.Message : error;
                                    Application.Current.Dispatcher.BeginInvoke(new System.Action(() => MessageBoxEx.Show(Application.Current.MainWindow, message, Properties.Resources.String10, MessageBoxButton.OK, MessageBoxImage.Warning)));
                                }

                                // Scanning restarts before isWritingProgram is cleared; the
                                // requery at Background priority then re-enables
                                // CommandWriteProgram.
                                System.Threading.Thread.Sleep(4000);
                                this.DeviceViewModel.Device.StartScanning();
                                // Сбрасываем признак, что идет запись программы
                                isWritingProgram = false;

                                // UpdateCommandManager
                                Application.Current.Dispatcher.Invoke(
                                    new System.Action(() => CommandManager.InvalidateRequerySuggested()),
                                    System.Windows.Threading.DispatcherPriority.Background);
                            });
                    });
                }
            }
            catch (Jalmenex.ProgrammableRelay.ProgrammableRelayException ex)
            {
                // These catches cover the code before the task starts (generation, compiling,
                // framing); failures inside the task are reported by the continuation instead.
                MessageBoxEx.Show(ex.Message, Properties.Resources.String10, MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            catch (System.Exception ex)
            {
                MessageBoxEx.Show(ex.Message, Properties.Resources.AppTitle, MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// Сбрасывает параметры в значения по умолчанию.
        /// </summary>
        private void ResetAllParameters()
        {
            if (ViewModelConfig == null)
            {
                return;
            }

            // For every parameter, including those already at their default, PreviousValue is set
            // to DefaultValue and then AplyValue is called once.
            foreach (var item in ViewModelConfig.Parameters)
            {
                item.PreviousValue = item.DefaultValue;
                item.AplyValue();
            }
        }
    }
}
