/*
 * Runs the editor's main window: it holds the open project, meaning a Configuration wrapped in
 * ConfigurationViewModel plus the markers on the canvas, loads and saves it as named sections
 * through SerializationManager, and tracks unsaved edits in IsModified and a separate flag for the
 * installer. The view must set the MainWindow attached property first, because that callback
 * supplies the canvas and ViewModelConfig that the document, filter and drop code work on. Three
 * filter modes share the default collection view of the parameter list: text search, parameters
 * with errors, and parameters of one marker. The device commands compile the export elements into
 * padded frames and write them to the relay found by background port scanning. The setup commands
 * write an InnoSetup script, compile it on a worker task and can then run the built installer.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.Serialization;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Jalmenex.Compiling;
using Jalmenex.Compiling.Export;
using Jalmenex.General;
using Jalmenex.GeneralData;
using Jalmenex.GeneralData.Extensions;
using Jalmenex.GeneralData.Properties;
using Jalmenex.ProgrammableRelay;
namespace EditorPlugins.ViewModels
{
    /// <summary>
    /// Also handles drops through IDropHandler: Drop, DragOver and DragLeave hit-test the canvas to
    /// find out whether the pointer is over an existing Marker or over empty space.
    /// </summary>
    internal sealed class MainWindowViewModel : BaseViewModel, IDropHandler
    {
        /// <summary>
        /// The callback wires the view to this view model. It takes the canvas from the MainWindow
        /// view and builds ViewModelConfig around an empty Configuration. Until this runs, canvas
        /// and ViewModelConfig are null, so the view has to set this property before any document
        /// or filter command executes.
        /// </summary>
        public static readonly DependencyProperty MainWindowProperty = DependencyProperty.RegisterAttached("MainWindow", typeof(MainWindowViewModel), typeof(MainWindowViewModel), new FrameworkPropertyMetadata(null)
        {
            PropertyChangedCallback = (d, e) =>
            {
                var window = d as EditorPlugins.Views.MainWindow;
                var viewModel = e.NewValue as MainWindowViewModel;
                // The callback casts d without a check, so the property only works when it is set
                // on the MainWindow view.
                viewModel.canvas = window.canvasConfiguration;
                var configuration = new Configuration(string.Empty);
                // Any edit reported by the configuration view model goes through the Modified
                // callback into IsModified. That setter marks both the project and the installer
                // as outdated and refreshes Title.
                viewModel.ViewModelConfig = new ConfigurationViewModel(configuration.ParameterTypes)
                {
                    Configuration = configuration,
                    Modified = () => viewModel.IsModified = true
                };
            }
        });
        /// <summary>
        /// Shows or hides an element with a half-second fade. True makes the element visible and
        /// animates Opacity from 0 to 0.9. False animates from 1.0 down to 0 and collapses the
        /// element only when the animation completes, so it stays hit-testable while it fades.
        /// </summary>
        public static readonly DependencyProperty IsShowElementProperty = DependencyProperty.RegisterAttached("IsShowElement", typeof(bool), typeof(MainWindowViewModel), new FrameworkPropertyMetadata(false)
        {
            PropertyChangedCallback = (d, e) =>
            {
                var element = d as FrameworkElement;
                if ((bool)e.NewValue)
                {
                    element.Visibility = System.Windows.Visibility.Visible;
                    // Visibility has to be set before the animation starts; a collapsed element
                    // would not render the fade-in at all.
                    element.BeginAnimation(FrameworkElement.OpacityProperty, new DoubleAnimation(0.0, 0.9, TimeSpan.FromSeconds(0.5)));
                }
                else
                {
                    var animation = new DoubleAnimation(1.0, 0.0, TimeSpan.FromSeconds(0.5))
                    {
                        DecelerationRatio = 1.0
                    };
                    // Collapsing in Completed instead of right away lets the whole fade-out play
                    // before the element leaves the layout.
                    animation.Completed += (by, ea) => element.Visibility = Visibility.Collapsed;
                    element.BeginAnimation(FrameworkElement.OpacityProperty, animation);
                }
            }
        });
        /// <summary>
        /// Turns any FrameworkElement into a double-click source. Each time the property changes, a
        /// MouseDown handler is subscribed that runs the bound command with the element's
        /// DataContext as parameter.
        /// </summary>
        public static readonly DependencyProperty MouseDoubleClickProperty = DependencyProperty.RegisterAttached("MouseDoubleClick", typeof(ICommand), typeof(MainWindowViewModel), new FrameworkPropertyMetadata(null)
        {
            PropertyChangedCallback = (d, e) =>
            {
                var element = d as FrameworkElement;
                var command = e.NewValue as ICommand;
                element.MouseDown += (s, ea) =>
                {
                    // ClickCount above 1 picks out the second and later clicks of a multi-click,
                    // and CanExecute is checked with the same DataContext that Execute receives.
                    if ((ea.ClickCount > 1) && command.CanExecute(element.DataContext))
                    {
                        command.Execute(element.DataContext);
                    }
                };
            }
        });
        /// <summary>
        /// Binding a ParameterViewModel here selects it in the target ListBox and scrolls it into
        /// view. The cast needs d to be a ListBox.
        /// </summary>
        public static readonly DependencyProperty ScrollToParameterProperty = DependencyProperty.RegisterAttached("ScrollToParameter", typeof(ParameterViewModel), typeof(MainWindowViewModel), new FrameworkPropertyMetadata(null)
        {
            PropertyChangedCallback = (d, e) =>
            {
                var listBox = d as ListBox;
                listBox.SelectedItem = e.NewValue;
                listBox.ScrollIntoView(e.NewValue);
            }
        });

        /// <summary>
        /// Set only by the MainWindow attached property callback. It is used for markers, hit
        /// testing and resets.
        /// </summary>
        private CanvasConfiguration canvas;
        private string fileProject;
        /// <summary>
        /// isModified tracks unsaved project changes. isModifiedSetup, below, tracks whether the
        /// installer has to be rebuilt. Every path that sets isModified also sets isModifiedSetup,
        /// but only a successful compile clears isModifiedSetup.
        /// </summary>
        private bool isModified;
        private bool isShowErrorParameters;
        private bool isShowElementParameters;
        private string textFilterParameters;
        private bool isShowTitleFilter;
        private string textFindParameter;
        private bool isShowFindParameterInList;
        private ParameterViewModel visibledParameter;
        private bool isSinglePropertyItem;
        private DeviceViewModel deviceViewModel;
        private string imageConnected;
        /// <summary>
        /// Progress state is shared by the installer build and the program write, since both report
        /// through ValueProgress and IsProgressVisibled.
        /// </summary>
        private bool isProgressVisibled;
        private decimal valueProgress;
        /// <summary>
        /// True while frames are being written to the device. CommandWriteProgram's CanExecute
        /// reads it to block a second write.
        /// </summary>
        private bool isWritingProgram;
        private string textHelpDragDrop;
        private string nameSetup;
        private string fileNameSetup;
        private string versionSetup;
        private bool isModifiedSetup;
        /// <summary>
        /// Set on the worker task for the whole InnoSetup compile. CommandStartSetup reads it to
        /// stay disabled until the compile ends.
        /// </summary>
        private bool isCompiling;
        private string statusMessage;
        private bool isShowStatusMessage;
        private ICommand commandAddedParameter;
        private ICommand commandAbout;
        private ICommand commandPortSettings;
        private ICommand commandWriteProgram;
        private ICommand commandFolderSetups;
        private ICommand commandStartSetup;
        private ICommand commandCompile;
        private ICommand commandLoaded;

        /// <summary>
        /// Works as a one-shot pulse. The setter raises a change with the new value and then resets
        /// the field, so handlers reading during the notification see the value and later reads
        /// return false. Because there is no equality check, each new non-empty status message
        /// raises true again.
        /// </summary>
        public bool IsShowStatusMessage
        {
            get { return isShowStatusMessage; }
            set
            {
                isShowStatusMessage = value;
                OnPropertyChanged(() => IsShowStatusMessage);
                isShowStatusMessage = false;
            }
        }

        public string StatusMessage
        {
            get { return statusMessage; }
            set
            {
                statusMessage = value;
                OnPropertyChanged(() => StatusMessage);
                // Each non-empty message pulses IsShowStatusMessage. A null or empty one pulses
                // false.
                IsShowStatusMessage = string.IsNullOrEmpty(value) == false;
            }
        }

        /// <summary>
        /// The three setup fields compare with the current culture and return early on equal
        /// values. Any real change marks the installer as outdated, which enables CommandCompile.
        /// </summary>
        public string VersionSetup
        {
            get { return versionSetup; }
            set
            {
                if (string.Equals(versionSetup, value, StringComparison.CurrentCulture))
                {
                    return;
                }
                versionSetup = value;
                isModifiedSetup = true;
                OnPropertyChanged(() => VersionSetup);
            }
        }

        public string FileNameSetup
        {
            get { return fileNameSetup; }
            set
            {
                if (string.Equals(fileNameSetup, value, StringComparison.CurrentCulture))
                {
                    return;
                }
                fileNameSetup = value;
                isModifiedSetup = true;
                OnPropertyChanged(() => FileNameSetup);
            }
        }

        public string NameSetup
        {
            get { return nameSetup; }
            set
            {
                if (string.Equals(nameSetup, value, StringComparison.CurrentCulture))
                {
                    return;
                }
                nameSetup = value;
                isModifiedSetup = true;
                OnPropertyChanged(() => NameSetup);
            }
        }

        /// <summary>
        /// Builds an inline markup string of hyperlinks, one per recent project that still exists
        /// on disk, each bound to CommandOpen with the full path as parameter. The list is shown
        /// newest first, and a placeholder run appears when no listed file exists.
        /// </summary>
        public string TextRecentFiles
        {
            get
            {
                var recentList = new List<string>(Properties.Settings.Default.RecentFiles.Count);
                foreach (string file in Properties.Settings.Default.RecentFiles)
                {
                    if (File.Exists(file))
                    {
                        // SecurityElement.Escape replaces XML special characters, so a path
                        // containing an apostrophe or ampersand does not break the attribute
                        // quoting or the markup.
                        string escaped = System.Security.SecurityElement.Escape(file);
                        recentList.Add("<Hyperlink Command='{Binding Path=CommandOpen, Mode=OneTime}' CommandParameter='" + escaped + "' ToolTip='" + escaped + "'>" + System.Security.SecurityElement.Escape(Path.GetFileNameWithoutExtension(file)) + "</Hyperlink>");
                    }
                }
                if (recentList.Count == 0)
                {
                    return "<Run Foreground='LightSlateGray'>Еще не было открытых проектов...</Run>";
                }
                // OpenDocument appends the most recent file at the end of the settings list.
                // Reversing puts it first. For example, a stored list a, b, c is shown as c, b, a.
                recentList.Reverse();
                return string.Join("<LineBreak/>", recentList.ToArray());
            }
        }

        public string TextHelpDragDrop
        {
            get { return textHelpDragDrop; }
            set
            {
                textHelpDragDrop = value;
                OnPropertyChanged(() => TextHelpDragDrop);
            }
        }

        public string FileProject
        {
            get { return fileProject; }
            set
            {
                fileProject = value;
                OnPropertyChanged(() => FileProject);
            }
        }

        public decimal ValueProgress
        {
            get { return valueProgress; }
            set
            {
                valueProgress = value;
                OnPropertyChanged(() => ValueProgress);
            }
        }

        public bool IsProgressVisibled
        {
            get { return isProgressVisibled; }
            set
            {
                isProgressVisibled = value;
                OnPropertyChanged(() => IsProgressVisibled);
            }
        }

        public string ImageConnected
        {
            get { return imageConnected; }
            set
            {
                if (string.Equals(imageConnected, value, StringComparison.Ordinal))
                {
                    return;
                }
                imageConnected = value;
                OnPropertyChanged(() => ImageConnected);
            }
        }

        /// <summary>
        /// Created lazily on first access. The serial settings are read from the application
        /// settings, the integer settings are converted to enums with Enum.ToObject, the scan
        /// result handler is attached, and scanning starts.
        /// </summary>
        public DeviceViewModel DeviceViewModel
        {
            get
            {
                if (deviceViewModel == null)
                {
                    deviceViewModel = new DeviceViewModel();
                    deviceViewModel.PortName = Properties.Settings.Default.PortName;
                    // Enum.ToObject does not validate, so a stored number outside the enum's
                    // defined values passes through as an undefined enum value.
                    deviceViewModel.Device.BaudRate = (BaudRate)Enum.ToObject(typeof(BaudRate), Properties.Settings.Default.BaudRate);
                    deviceViewModel.Device.DataBits = (DataBits)Enum.ToObject(typeof(DataBits), Properties.Settings.Default.DataBits);
                    deviceViewModel.Device.Parity = (Parity)Enum.ToObject(typeof(Parity), Properties.Settings.Default.Parity);
                    deviceViewModel.Device.StopBits = (StopBits)Enum.ToObject(typeof(StopBits), Properties.Settings.Default.StopBits);
                    deviceViewModel.Device.ScanningCompleted += new EventHandler<ActionEventArgs<int, string>>(
                        (s, e) =>
                        {
                            // The scan result code picks the device state. 0 takes the scanned
                            // device as current and shows its name. 1 and 2 both clear the current
                            // device and set the undefined-name text, and differ only in the image
                            // they show.
                            switch (e.Arg1)
                            {
                                case 0:
                                    deviceViewModel.SetCurrentDevice(deviceViewModel.Device.Dev.Value);
                                    deviceViewModel.Name = deviceViewModel.Current.Name;
                                    ImageConnected = "pack://application:,,,/Jalmenex.GeneralData;component/Resources/02.png";
                                    break;
                                case 1:
                                    deviceViewModel.SetCurrentDevice(null);
                                    deviceViewModel.Name = "< не определен >";
                                    ImageConnected = "pack://application:,,,/Jalmenex.GeneralData;component/Resources/50.png";
                                    break;
                                case 2:
                                    deviceViewModel.SetCurrentDevice(null);
                                    deviceViewModel.Name = "< не определен >";
                                    ImageConnected = "pack://application:,,,/Jalmenex.GeneralData;component/Resources/02.png";
                                    break;
                            }
                        });
                    // Scanning starts right after the handler is attached, so the first
                    // ScanningCompleted event cannot be missed.
                    deviceViewModel.Device.StartScanning();
                }
                return deviceViewModel;
            }
        }

        public bool IsSinglePropertyItem
        {
            get { return isSinglePropertyItem; }
            set
            {
                isSinglePropertyItem = value;
                OnPropertyChanged(() => IsSinglePropertyItem);
            }
        }

        #region Paramaters
        public ParameterViewModel VisibledParameter
        {
            get { return visibledParameter; }
            set
            {
                visibledParameter = value;
                OnPropertyChanged(() => VisibledParameter);
            }
        }

        /// <summary>
        /// Searching is a filter mode of its own. A blank text removes the search filter, and the
        /// filter title is hidden only when neither the errors nor the element mode is on. Any
        /// other text turns both of those modes off and switches to find mode before the search
        /// filter is installed.
        /// </summary>
        public string TextFindParameter
        {
            get { return textFindParameter; }
            set
            {
                textFindParameter = value;
                OnPropertyChanged(() => TextFindParameter);
                // The default view is shared with FilterParameters, so installing a filter here
                // replaces any error or element filter set there.
                var viewSource = CollectionViewSource.GetDefaultView(ViewModelConfig.Parameters);
                if (string.IsNullOrWhiteSpace(value))
                {
                    if (viewSource.Filter != null)
                    {
                        // Сбрасываем фильтр.
                        viewSource.Filter = null;
                        // Entering search mode turns the two other modes off, so this check
                        // normally passes, and the title goes away together with the filter.
                        if (!EnableModeErrorParameters && !EnableModeElementParameters)
                        {
                            IsShowTitleFilter = false;
                        }
                    }
                    return;
                }
                // Both flags are set through their properties so that bound toggle buttons update.
                // The error or element filter itself is replaced below when viewSource.Filter is
                // assigned.
                EnableModeElementParameters = false;
                EnableModeErrorParameters = false;
                EnableModeFindParameterInList = true;
                if (!IsShowTitleFilter)
                {
                    // The title is shown at Background priority, after pending layout and input
                    // work, the same way FilterParameters does it.
                    Application.Current.Dispatcher.BeginInvoke(new Action(() => IsShowTitleFilter = true), System.Windows.Threading.DispatcherPriority.Background);
                }
                // Фильтрует параметры.
                int count = 0;
                int finded = 0;
                // Matches the text case-insensitively in either the description or the name. The
                // closure reads the field textFindParameter, so a later search reuses this lambda
                // shape with the new text only after it is assigned again.
                viewSource.Filter = (obj) =>
                {
                    count++;
                    var parameter = obj as ParameterViewModel;
                    bool result = parameter.Parameter.Description.IndexOf(textFindParameter, StringComparison.CurrentCultureIgnoreCase) >= 0 ||
                        parameter.Parameter.Name.IndexOf(textFindParameter, StringComparison.CurrentCultureIgnoreCase) >= 0;
                    if (result)
                    {
                        finded++;
                    }
                    return result;
                };
                // The counters are read right after the filter is assigned, so the caption
                // reflects the evaluations made during that assignment. For example, 12 parameters
                // of which 3 match give 3 found out of 12.
                TextFilterParameters = string.Format("Результаты поиска: {0} из {1}", finded, count);
            }
        }

        /// <summary>
        /// Turning find mode off clears the stored search text through the field. This skips the
        /// TextFindParameter setter and its filter logic, while still raising a change so the
        /// search box empties. This property raises no change of its own.
        /// </summary>
        public bool EnableModeFindParameterInList
        {
            get { return isShowFindParameterInList; }
            set
            {
                if (isShowFindParameterInList == value)
                {
                    return;
                }
                isShowFindParameterInList = value;
                if (value == false)
                {
                    // Отключили режим поиска.
                    textFindParameter = null;
                    OnPropertyChanged(() => TextFindParameter);
                }
            }
        }

        public bool IsShowTitleFilter
        {
            get { return isShowTitleFilter; }
            set
            {
                if (isShowTitleFilter == value)
                {
                    return;
                }
                isShowTitleFilter = value;
                OnPropertyChanged(() => IsShowTitleFilter);
            }
        }

        public string TextFilterParameters
        {
            get { return textFilterParameters; }
            set
            {
                textFilterParameters = value;
                OnPropertyChanged(() => TextFilterParameters);
            }
        }

        /// <summary>
        /// The two mode flags return early on equal values and raise a change only on a real
        /// switch. The filter itself is applied by FilterParameters, not by these setters.
        /// </summary>
        public bool EnableModeErrorParameters
        {
            get { return isShowErrorParameters; }
            set
            {
                if (EnableModeErrorParameters == value) {
                    return;
                }
                isShowErrorParameters = value;
                OnPropertyChanged(() => EnableModeErrorParameters);
            }
        }

        public bool EnableModeElementParameters
        {
            get { return isShowElementParameters; }
            set
            {
                if (EnableModeElementParameters == value) {
                    return;
                }
                isShowElementParameters = value;
                OnPropertyChanged(() => EnableModeElementParameters);
            }
        }
        #endregion

        /// <summary>
        /// Built on read from the application title, the project path and an asterisk for unsaved
        /// changes. For example, an edited project at C:\p.owle shows the title, then " -
        /// C:\p.owle*". IsModified raises the change for Title.
        /// </summary>
        public string Title
        {
            get { return Properties.Resources.AppTitle + (string.IsNullOrEmpty(fileProject) ? string.Empty : " - " + fileProject) + (IsModified ? "*" : string.Empty); }
        }

        /// <summary>
        /// Every assignment, including false after a save or open, also marks the installer as
        /// outdated. That keeps CommandCompile enabled after the project file changes on disk.
        /// </summary>
        public bool IsModified
        {
            get { return isModified; }
            set
            {
                isModified = value;
                //  Обновить и установщик.
                isModifiedSetup = true;
                OnPropertyChanged(() => Title);
            }
        }

        /// <summary>
        /// Replaced only by the MainWindow attached property callback. Open and New swap the
        /// Configuration inside it rather than the view model.
        /// </summary>
        public ConfigurationViewModel ViewModelConfig { get; private set; }

        public static MainWindowViewModel GetMainWindow(DependencyObject obj)
        {
            return (MainWindowViewModel)obj.GetValue(MainWindowProperty);
        }

        public static void SetMainWindow(DependencyObject obj, MainWindowViewModel value)
        {
            obj.SetValue(MainWindowProperty, value);
        }

        public static bool GetIsShowElement(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsShowElementProperty);
        }

        public static void SetIsShowElement(DependencyObject obj, bool value)
        {
            obj.SetValue(IsShowElementProperty, value);
        }
        /// <summary>
        /// Для двойного нажатия.
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static ICommand GetMouseDoubleClick(DependencyObject obj)
        {
            return (ICommand)obj.GetValue(MouseDoubleClickProperty);
        }

        public static void SetMouseDoubleClick(DependencyObject obj, ICommand value)
        {
            obj.SetValue(MouseDoubleClickProperty, value);
        }

        public static ParameterViewModel GetScrollToParameter(DependencyObject obj)
        {
            return (ParameterViewModel)obj.GetValue(ScrollToParameterProperty);
        }

        public static void SetScrollToParameter(DependencyObject obj, ParameterViewModel value)
        {
            obj.SetValue(ScrollToParameterProperty, value);
        }

        /// <summary>
        /// Commands with backing fields are created on first read and cached, so the view always
        /// binds to the same instance.
        /// </summary>
        public ICommand CommandLoaded
        {
            get
            {
                return commandLoaded ?? (commandLoaded =
                    new BaseCommand(
                        //  Execute
                        OnWindowLoaded, null));
            }
        }

        /// <summary>
        /// Enabled only while the installer is outdated. CreateSetup reports folder and file-copy
        /// failures as InvalidOperationException, which ends up here as a message box.
        /// </summary>
        public ICommand CommandCompile
        {
            get
            {
                // CanExecute reads isModifiedSetup, so a successful compile on the worker task
                // disables the command until the setup fields or the project change again.
                return commandCompile ?? (commandCompile =
                    new BaseCommand(
                        () =>
                        {
                            try
                            {
                                CreateSetup();
                            }
                            catch (InvalidOperationException error)
                            {
                                MessageBoxEx.Show(error.Message, Properties.Resources.AppTitle, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                            }
                        },
                        //  CanExecute
                        () => isModifiedSetup));
            }
        }

        /// <summary>
        /// Runs the installer from the Output folder under the user's documents folder. When the
        /// installer is outdated, it is rebuilt first and started from the callback that
        /// CreateSetup runs only after a successful compile.
        /// </summary>
        public ICommand CommandStartSetup
        {
            get
            {
                return commandStartSetup ?? (commandStartSetup =
                    new BaseCommand(
                        //  Execute
                        () =>
                        {
                            try
                            {
                                // The file name is read when the path is built, so changing
                                // FileNameSetup while a build is running points the launch at the
                                // new name.
                                if (isModifiedSetup)
                                {
                                    CreateSetup(() => System.Diagnostics.Process.Start(Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), @"Редактор проектов JALMENEX Logic\Output\" + fileNameSetup + ".exe")));
                                }
                                else
                                {
                                    // When no build has been done under this name, Process.Start
                                    // fails and the exception is reported by the handlers below.
                                    System.Diagnostics.Process.Start(Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), @"Редактор проектов JALMENEX Logic\Output\" + fileNameSetup + ".exe"));
                                }
                            }
                            catch (System.ComponentModel.Win32Exception error)
                            {
                                MessageBoxEx.Show(error.Message, Properties.Resources.AppTitle, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                            }
                            catch (FileNotFoundException fnfEx)
                            {
                                MessageBoxEx.Show(fnfEx.Message, Properties.Resources.AppTitle, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                            }
                            catch (InvalidOperationException error)
                            {
                                MessageBoxEx.Show(error.Message, Properties.Resources.AppTitle, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                            }
                        },
                        //  CanExecute
                        () => isCompiling == false));
            }
        }

        /// <summary>
        /// Opens the documents subfolder that CreateSetup creates. If the folder is not there,
        /// Process.Start throws Win32Exception and a message is shown instead.
        /// </summary>
        public ICommand CommandFolderSetups
        {
            get
            {
                return commandFolderSetups ?? (commandFolderSetups =
                    new BaseCommand(
                        //  Execute
                        () =>
                        {
                            try
                            {
                                System.Diagnostics.Process.Start(Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), "Редактор проектов JALMENEX Logic"));
                            }
                            catch (System.ComponentModel.Win32Exception)
                            {
                                MessageBoxEx.Show("Папка с дистрибутивами по каким-либо причинам отсутствует.", Properties.Resources.AppTitle, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                            }
                        },
                        //  CanExecute
                        null));

            }
        }

        public ICommand CommandNew { get; private set; }

        public ICommand CommandOpen { get; private set; }

        public ICommand CommandLoadImage { get; private set; }

        public ICommand CommandDeleteParameter { get; private set; }

        public ICommand CommandUnlinked { get; private set; }

        public ICommand CommandSave { get; private set; }

        public ICommand CommandSaveAs { get; private set; }

        public ICommand CommandInfoConfig { get; private set; }

        public ICommand CommandFindParameter { get; private set; }

        public ICommand CommandCloseFilterParameters { get; private set; }

        public ICommand CommandFilterElementContour { get; private set; }

        public ICommand CommandFilterErrorParameters { get; private set; }

        /// <summary>
        /// Adds the given property as a new parameter and marks it used, so each property can be
        /// added only once. Assigning VisibledParameter publishes the new parameter to whatever
        /// binds to it.
        /// </summary>
        public ICommand CommandAddedParameter
        {
            get
            {
                return commandAddedParameter ?? (commandAddedParameter =
                    new BaseCommand(
                        //  Execute
                        (param) =>
                        {
                            var property = param as PropertyViewModel;
                            // The cast result is used without a null check here. CanExecute below
                            // returns false for null, so a bound button never calls Execute with a
                            // non-property.
                            if (property.IsUsed)
                            {
                                return;
                            }
                            try
                            {
                                // IsUsed is set only after AddNewParameter succeeds. When the
                                // configuration rejects the property with NotSupportedException,
                                // it stays available.
                                VisibledParameter = ViewModelConfig.AddNewParameter(property);
                                property.IsUsed = true;
                            }
                            catch (NotSupportedException error)
                            {
                                MessageBoxEx.Show(Application.Current.MainWindow, error.Message, Properties.Resources.AppTitle, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                            }
                        },
                        //  CanExecute
                        (param) =>
                        {
                            // Returns false for anything that is not a PropertyViewModel and for
                            // properties already used.
                            var property = param as PropertyViewModel;
                            if (property == null)
                            {
                                return false;
                            }
                            return property.IsUsed == false;
                        }));
            }
        }

        public ICommand CommandSingleProperty { get; private set; }

        public ICommand CommandAbout
        {
            get
            {
                return commandAbout ?? (commandAbout =
                    new BaseCommand(
                        //  Execute
                        () =>
                        {
                            IWindow window = GetWindowInstance<WPFAboutBox1>(new AboutViewModel());
                            window.ShowDialog(Application.Current.MainWindow);
                        }, null));
            }
        }



        /// <summary>
        /// Port settings need scanning to pause while the dialog is open. OnPortSetings does this
        /// through the device's StopScanning callback.
        /// </summary>
        public ICommand CommandPortSettings
        {
            get
            {
                return commandPortSettings ?? (commandPortSettings =
                    new BaseCommand(
                        //  Execute
                        OnPortSetings, null));
            }
        }

        /// <summary>
        /// Disabled while a write is running. The write continuation clears the flag and forces a
        /// requery so the button enables again.
        /// </summary>
        public ICommand CommandWriteProgram
        {
            get
            {
                return commandWriteProgram ?? (commandWriteProgram =
                    new BaseCommand(OnWriteProgram,
                        //  CanExecute
                        () => isWritingProgram == false));
            }
        }

        /// <summary>
        /// Конструктор.
        /// </summary>
        public MainWindowViewModel() : base()
        {
            // Defaults for the installer name, file name and version. isModifiedSetup starts as
            // true, so the first compile is always allowed.
            isSinglePropertyItem = true;
            nameSetup = "Конфигуратор ПР";
            fileNameSetup = "setup";
            versionSetup = "1.0.0.1";
            isModifiedSetup = true;
            CommandNew = new BaseCommand(OnNewDocument, null);
            CommandOpen = new BaseCommand(OnOpenDocument, null);
            CommandLoadImage = new BaseCommand(OnLoadImageConfiguration, null);
            // Delete and info are disabled for a null parameter. Unlinked has no CanExecute and
            // relies on Unlinked's own null check.
            CommandDeleteParameter = new BaseCommand(OnDeleteParameter,
                (parameter) => parameter != null);
            CommandUnlinked = new BaseCommand((obj) => Unlinked(obj as ParameterViewModel), null);
            CommandSave = new BaseCommand(OnSaveDocument, null);
            CommandSaveAs = new BaseCommand(OnSaveAsDocument, null);
            CommandInfoConfig = new BaseCommand(OnShowInfoConfiguration,
                (parameter) => parameter != null);
            CommandCloseFilterParameters = new BaseCommand(OnCloseFilterParameters, null);
            CommandFilterElementContour = new BaseCommand(OnFilterElementContour, null);
            CommandFilterErrorParameters = new BaseCommand(OnFilterErrorParameters, null);
            CommandSingleProperty = new BaseCommand(OnSingleExpandProperty, null);
            CommandFindParameter = new BaseCommand(OpenFindDialog, null);
            // Closing is cancelled when the user picks Cancel in the save prompt or when the
            // chosen save fails.
            ClosingView += (s, e) => e.Cancel = !CheckIsModifiedAndSave(true);
            // After the window has closed, the device connection is released. If the device view
            // model was never created, reading DeviceViewModel creates it at this point.
            ClosedView += (d, e) => DeviceViewModel.CloseDevice();
        }

        /// <summary>
        /// Resets to an empty project only after any pending changes have been saved or discarded.
        /// The order matters: IsModified is cleared last, because the earlier steps are not what
        /// triggers the prompt.
        /// </summary>
        private void OnNewDocument()
        {
            if (!CheckIsModifiedAndSave(true))
            {
                return;
            }
            // The export property list and the canvas markers are cleared separately, because
            // neither is owned by the Configuration that is being replaced.
            ViewModelConfig.Configuration = new Configuration(string.Empty);
            ViewModelConfig.PropertiesExport.Clear();
            canvas.Reset();
            FileProject = null;
            IsModified = false;
        }

        /// <summary>
        /// A non-null parameter comes from a recent-file hyperlink built by TextRecentFiles and is
        /// treated as a path. Without one, a file dialog asks for the project.
        /// </summary>
        private void OnOpenDocument(object param)
        {
            if (!CheckIsModifiedAndSave(true))
            {
                return;
            }
            // A non-string parameter becomes a null path here and is passed on to OpenDocument as
            // it is.
            if (param != null)
            {
                // Получить из текста ссылки путь к файлу проекта.
                string filePath = param as string;
                OpenDocument(filePath);
                return;
            }
            // Показывает диалог Открыть проект.
            var dlg = new Microsoft.Win32.OpenFileDialog();
            dlg.Filter = "Файлы проектов (*.owle)|*.owle|Все файлы (*.*)|*.*";
            dlg.FilterIndex = 1;
            dlg.RestoreDirectory = true;
            dlg.Title = "Выберите файл проекта...";
            var result = dlg.ShowDialog();
            if (result == true)
            {
                OpenDocument(dlg.FileName);
            }
        }

        /// <summary>
        /// Reads the project file as named sections and rebuilds the configuration, the export list
        /// and the markers. It then moves the path to the top of the recent-files list. Read and
        /// format errors show a message and leave FileProject and IsModified unchanged.
        /// </summary>
        internal void OpenDocument(string fileName)
        {
            using (var wait = new WaitCursor(Application.Current.MainWindow))
            {
                // The types listed here are the ones the manager is told about for the object
                // sections of the file.
                var manager = new SerializationManager(new Type[] {
                    typeof(Configuration), typeof(DeviceDescription), typeof(Jalmenex.General.DayWeekLogic)
                });
                try
                {
                    manager.LoadFromFile(fileName);
                    // The old state is cleared only after LoadFromFile has succeeded, so a file
                    // that fails to load leaves the current project untouched.
                    ViewModelConfig.Configuration = null;
                    ViewModelConfig.PropertiesExport.Clear();
                    canvas.Reset();
                    // Sections are handled in file order, and names that are not listed are
                    // skipped. SaveDocument writes them as ExportElements, DeviceDescription,
                    // Configuration and Visuals, so the parameters already exist when the markers
                    // are linked.
                    manager.Sections.ForEach(section =>
                    {
                        switch (section.Name)
                        {
                            case "ExportElements":
                                ViewModelConfig.SetExportElements(section.DeserializeDataAsBinary<List<ExportElement>>());
                                break;
                            case "DeviceDescription":
                                ViewModelConfig.DeviceDescription = (section.Object as DeviceDescription);
                                break;
                            case "Configuration":
                                ViewModelConfig.Configuration = (section.Object as Configuration);
                                break;
                            // Markers are stored as binary data. Their canvas position comes from
                            // their saved Location, and each one is hooked to mark the project
                            // modified and to push its selection into the canvas.
                            case "Visuals":
                                var visuals = section.DeserializeDataAsBinary<List<Marker>>();
                                visuals.ForEach(item =>
                                {
                                    item.SetValue(Canvas.LeftProperty, item.Location.X);
                                    item.SetValue(Canvas.TopProperty, item.Location.Y);
                                    canvas.Children.Add(item);
                                    item.Modified += (d, e) => IsModified = true;
                                    // OneWayToSource means the marker writes its SelectedParameter
                                    // into the canvas, not the other way round. The extra Source
                                    // assignment repeats the initializer.
                                    var binding = new Binding("SelectedParameter") { Source = canvas, Mode = BindingMode.OneWayToSource };
                                    binding.Source = canvas;
                                    item.SetBinding(Marker.SelectedParameterProperty, binding);
                                });
                                // Each parameter is linked to the first marker that lists its Id,
                                // and added to that marker's Parameters. Parameters without a
                                // matching marker end up with a null VisualObject.
                                if (visuals.Count > 0)
                                {
                                    foreach (var parameter in ViewModelConfig.Parameters)
                                    {
                                        // Связать параметр и графический объект
                                        parameter.VisualObject = visuals.FirstOrDefault((visual) => visual.ExistParameter(parameter.Id));
                                        if (parameter.VisualObject != null)
                                        {
                                            parameter.VisualObject.Parameters.Add(parameter);
                                        }
                                    }
                                }
                                break;
                        }
                    });
                    // A file without a Configuration section still yields an empty, usable
                    // configuration.
                    if (ViewModelConfig.Configuration == null)
                    {
                        ViewModelConfig.Configuration = new Configuration(string.Empty);
                    }
                    FileProject = fileName;
                    IsModified = false;
                    // Сохранить путь в списке последних документов.
                    var recentFiles = Properties.Settings.Default.RecentFiles;
                    int indexRecentFile; //  для устранения дубликатов.
                    // All earlier copies of the path are removed before it is appended, so the
                    // list never holds duplicates. The loop then drops the oldest entries beyond
                    // ten. For example, with a, b, c stored and b opened, the list becomes a, c,
                    // b.
                    while ((indexRecentFile = recentFiles.IndexOf(fileName)) >= 0)
                    {
                        recentFiles.RemoveAt(indexRecentFile);
                    }
                    recentFiles.Add(fileName);
                    while (recentFiles.Count > 10)
                    {
                        recentFiles.RemoveAt(0);
                    }
                    // The settings are saved right away, and the change for TextRecentFiles
                    // rebuilds the start-page links.
                    Properties.Settings.Default.Save();
                    OnPropertyChanged(() => TextRecentFiles);
                }
                catch (InvalidOperationException error)
                {
                    MessageBoxEx.Show(error.Message, Properties.Resources.AppTitle, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                }
                catch (SerializationException)
                {
                    MessageBoxEx.Show("Неверный формат данных.", Properties.Resources.AppTitle, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                }
            }
        }

        /// <summary>
        /// Saves the project to its current path, or asks for a path on Save As or for a project
        /// never saved. It returns true only when the file was written. Any parameter with an error
        /// blocks saving, and the user is offered to switch the list to the errors filter.
        /// </summary>
        private bool SaveDocument(bool saveAs = false)
        {
            #region Check
            if (ViewModelConfig.Parameters.Any(param => param.HasError))
            {
                if (MessageBoxEx.Show(Properties.Resources.String4, Properties.Resources.AppTitle, MessageBoxButton.YesNo, MessageBoxImage.Exclamation) == MessageBoxResult.Yes)
                {
                    // The filter switch is queued at Background priority, so it runs after the
                    // message box has closed and after the caller has handled the false result.
                    Application.Current.Dispatcher.BeginInvoke(new Action(() => {
                        EnableModeErrorParameters = true;
                        FilterParameters(this, (parameter) => parameter.HasError, null);
                    }), System.Windows.Threading.DispatcherPriority.Background);
                }
                return false;
            }
            #endregion
            string fileResult = fileProject;
            // The dialog result goes into fileResult, not fileProject. A cancelled Save As leaves
            // the current project path as it was.
            if (saveAs || string.IsNullOrEmpty(fileProject))
            {
                // Получить полный путь к файлу проекта.
                var dlg = new Microsoft.Win32.SaveFileDialog();
                dlg.Filter = "Файлы проектов (*.owle)|*.owle|Все файлы (*.*)|*.*";
                dlg.FilterIndex = 1;
                dlg.OverwritePrompt = true;
                dlg.Title = "Выберите файл для сохранения проекта...";
                var result =  dlg.ShowDialog(Application.Current.MainWindow);
                if ((result != true) || string.IsNullOrEmpty(fileResult = dlg.FileName))
                {
                    return false;
                }
            }
            using (var wait = new WaitCursor(Application.Current.MainWindow))
            {
                // The same type list is used when the sections are read back in OpenDocument, with
                // ClockValue added here.
                var manager = new SerializationManager(new Type[] {
                    typeof(Configuration), typeof(ClockValue), typeof(DeviceDescription), typeof(DayWeekLogic)
                });
                try
                {
                    // Запись элементов экспорта.
                    var section = new Section("ExportElements");
                    section.SerializeDataAsBinary(new List<ExportElement>(ViewModelConfig.ExportElements));
                    manager.Sections.Add(section);
                    // Запись описания устройства.
                    manager.Sections.Add(new Section("DeviceDescription", ViewModelConfig.DeviceDescription));
                    // Запись конфигурации.
                    manager.Sections.Add(new Section("Configuration", ViewModelConfig.Configuration));
                    // Запись графических объектов.
                    var visuals = canvas.Children.OfType<Marker>();
                    // Before the markers are serialized, each parameter stores its marker's Title
                    // as VisualGroupName, or null when it has no marker. The Visuals section is
                    // written only when there is at least one marker.
                    if (visuals.Count() > 0)
                    {
                        foreach (var item in visuals.SelectMany(marker => marker.Parameters, (marker, p) => p))
                        {
                            item.Parameter.VisualGroupName = item.VisualObject != null ? item.VisualObject.Title : null;
                        }
                        section = new Section("Visuals");
                        section.SerializeDataAsBinary(new List<Marker>(visuals));
                        manager.Sections.Add(section);
                    }
                    // FileProject and IsModified change only after SaveToFile has returned, so a
                    // failed write keeps the old path and the unsaved mark.
                    manager.SaveToFile(fileResult);
                    FileProject = fileResult;
                    IsModified = false;
                    return true;
                }
                catch (InvalidOperationException error)
                {
                    MessageBoxEx.Show(error.Message, Properties.Resources.AppTitle, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                }
                catch (SerializationException error)
                {
                    MessageBoxEx.Show(error.Message, Properties.Resources.AppTitle, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                }
            }
            return false;
        }

        private void OnSaveDocument()
        {
            SaveDocument();
        }

        private void OnSaveAsDocument()
        {
            SaveDocument(saveAs: true);
        }

        private void OnLoadImageConfiguration()
        {
            // Показывает диалог Открыть файл.
            var dlg = new Microsoft.Win32.OpenFileDialog();
            dlg.Filter = "Файлы изображений (*.jpg, *.jpeg, *.png, *.bmp)|*.jpg;*.jpeg;*.png;*.bmp|Все файлы (*.*)|*.*";
            dlg.FilterIndex = 1;
            dlg.RestoreDirectory = true;
            dlg.Title = "Выберите изображение конфигурации...";
            var result = dlg.ShowDialog();
            if (result == true)
            {
                ViewModelConfig.LoadImageConfiguration(dlg.FileName);
            }
        }

        /// <summary>
        /// The parameter must be a ConfigurationViewModel. The command's CanExecute already rules
        /// out null.
        /// </summary>
        private void OnShowInfoConfiguration(object parameter)
        {
            var configurationViewModel = parameter as ConfigurationViewModel;
            var viewModel = new InfoConfigurationViewModel(configurationViewModel.Configuration);
            IWindow window = GetWindowInstance<EditorPlugins.Views.InfoOfConfiguration>(viewModel);
            window.ShowDialog(Application.Current.MainWindow);
        }

        /// <summary>
        /// Removes the parameter's link to its marker first, then removes the parameter from the
        /// configuration. A non-parameter argument throws ArgumentException.
        /// </summary>
        private void OnDeleteParameter(object obj)
        {
            var parameter = obj as ParameterViewModel;
            if (parameter == null)
            {
                throw new ArgumentException(Properties.Resources.String1);
            }
            Unlinked(parameter);
            ViewModelConfig.DeleteParameter(parameter);
        }

        /// <summary>
        /// CanvasConfiguration decides what unlinking does. The callback passed to it shows an
        /// information message and returns true.
        /// </summary>
        private void Unlinked(ParameterViewModel parameter)
        {
            if (parameter == null)
            {
                throw new ArgumentException(Properties.Resources.String2);
            }
            canvas.Unlinked(parameter, () =>
            {
                MessageBoxEx.Show(Properties.Resources.String6, Properties.Resources.AppTitle, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return true;
            });
        }

        /// <summary>
        /// Opens the shared find dialog without blocking and centers it over the list box. The list
        /// box's screen position is taken before the dialog is shown, and the dialog is placed once
        /// it has loaded and its size is known.
        /// </summary>
        private void OpenFindDialog(object obj)
        {
            var listBox = obj as ListBox;

            var viewModel = FindDialogViewModel.Current;
            Window dlg = GetWindowInstance<EditorPlugins.Views.FindDialogBox>(viewModel) as Window;
            var point = listBox.PointToScreen(new Point(0, 0));
            dlg.Loaded += (d, e) =>
            {
                // For example, a list box at screen x 100 and 300 wide with a 200 wide dialog
                // gives Left = 100 + 150 − 100 = 150.
                dlg.Left = point.X + listBox.ActualWidth / 2 - dlg.Width / 2;
                dlg.Top = point.Y + listBox.ActualHeight / 2 - dlg.Height / 2;
            };
            dlg.Owner = Application.Current.MainWindow;
            dlg.Show();
        }

        /// <summary>
        /// Проверяет необходимость сохранения документа,
        /// обеспечивает запрос у пользователя о сохранении изменений.
        /// </summary>
        /// <param name="canceled"></param>
        /// <returns></returns>
        private bool CheckIsModifiedAndSave(bool canceled)
        {
            // Returns true when the caller may continue, whether the changes were saved,
            // discarded, or there were none. It returns false when the user cancels or when the
            // chosen save does not finish.
            if (!IsModified)
            {
                return true;
            }
            // The canceled argument only decides whether a Cancel button is offered. Every call in
            // this class passes true.
            var result = MessageBoxEx.Show(Properties.Resources.String3, Properties.Resources.AppTitle,
                canceled ? MessageBoxButton.YesNoCancel : MessageBoxButton.YesNo,
                MessageBoxImage.Asterisk);
            if (result == MessageBoxResult.Yes)
            {
                // SaveDocument returns false on parameter errors or a cancelled file dialog, so
                // choosing Yes can still stop the caller.
                return SaveDocument();
            }
            // No discards the changes by clearing IsModified. Without this, the next check would
            // ask again.
            if (result != MessageBoxResult.Cancel)
            {
                IsModified = false;
            }
            return result != MessageBoxResult.Cancel;
        }

        /// <summary>
        /// Toggles whether only one export property may be expanded at a time. Turning it on
        /// collapses every expanded item except ExportElementViewModel.CurrentExpanded.
        /// </summary>
        private void OnSingleExpandProperty()
        {
            bool newValue = !IsSinglePropertyItem;
            if (newValue)
            {
                foreach (var item in ViewModelConfig.PropertiesExport.Where((item) => item.IsExpanded && !object.ReferenceEquals(ExportElementViewModel.CurrentExpanded, item)))
                {
                    item.IsExpanded = false;
                }
            }
            IsSinglePropertyItem = newValue;
        }

        /// <summary>
        /// Scanning is stopped before the settings dialog opens, and the dialog runs inside the
        /// StopScanning callback. Of the connection settings, this method saves only PortName when
        /// the dialog returns true. Scanning restarts afterwards, whatever the dialog result was.
        /// </summary>
        private void OnPortSetings()
        {
            this.DeviceViewModel.Device.StopScanning(() =>
            {
                IWindow window = GetWindowInstance<EditorPlugins.Views.PortSettingsWindow>(new PortSettingsViewModel(this.DeviceViewModel));
                bool? showDialog = window.ShowDialog(Application.Current.MainWindow);
                if (showDialog == true)
                {
                    // Сохранение параметров подключения в настройках.
                    Properties.Settings.Default.PortName = this.DeviceViewModel.PortName;
                    Properties.Settings.Default.Save();
                }
                this.DeviceViewModel.Device.StartScanning();
            });
        }

        /// <summary>
        /// Checks that the connected device's firmware matches a supported schema, compiles the
        /// export elements into a padded byte buffer, splits it into frames, and writes them on a
        /// worker task with progress. When the firmware version does not match, it can only show a
        /// message asking for an update.
        /// </summary>
        private void OnWriteProgram()
        {
            if (DeviceViewModel.Current == null)
            {
                MessageBoxEx.Show(Application.Current.MainWindow, Jalmenex.GeneralData.Properties.Resources.String30, Properties.Resources.AppTitle, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }

            bool isDowngradeProgram = false;

            // The version check works on a clone, so the loader version change below affects only
            // the schema lookup. The program generator still uses DeviceViewModel.Current.
            var deviceRead = this.DeviceViewModel.Current.Clone();
            try
            {
                #region Compare Firmware Version
                #region Исключение по версии
                VersionSchema deviceVersion = null;
                try
                {
                    // Получить из версии строку вида: "2,5,0,0".
                    string versionRawProgram = this.DeviceViewModel.Device.Ver.Value.TrimStart('V', 'v');
                    // Получить мажорную и минорную версию.
                    string[] verProgram = versionRawProgram.Split(new char[] { '.', ',' });

                    // The loader version read from the device chooses the path. The two listed
                    // values stop with a not-supported message. 0xDE88 on firmware with major
                    // version 2 or higher is looked up as 0xDC88 instead.
                    switch (deviceRead.LoaderDeviceVersion)
                    {
                        case 0xDC12: // V-4.0 Аналоги только на чтение.
                        case 0xDD12: // V-2.0 Аналоги только на чтение.
                            MessageBoxEx.Show(Application.Current.MainWindow,
                                "<Run Foreground='navy' FontWeight='bold'>Данный прибор временно не поддерживается.</Run>",
                                Properties.Resources.AppTitle, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                            return;
                        case 0xDE88:
                            if (verProgram.Length > 0 && uint.Parse(verProgram[0]) >= 2)
                            {
                                // Записать проект в режиме чтения версии 2.0.
                                deviceRead.LoaderDeviceVersion = 0xDC88;
                            }
                            break;
                    }

                    // Получить список поддерживаемых схем.
                    var verSchemas = DeviceViewModel.MapVersions;
                    // Найти совместимую версию по ID.
                    deviceVersion = verSchemas.Find((item) =>
                        {
                            // Schema ids are stored as hexadecimal text. For example, the id
                            // "DC88" parses to 0xDC88 and matches a clone whose loader version was
                            // changed above.
                            ushort id = ushort.Parse(item.Id, System.Globalization.NumberStyles.HexNumber);
                            return id == deviceRead.LoaderDeviceVersion;
                        });
                    // When no schema matches, the exception is caught by the handler just below
                    // and shown as a message, and nothing is written.
                    if (deviceVersion == null)
                    {
                        // Сообщение о несоответствии.
                        throw new ProgrammableRelayException(Jalmenex.GeneralData.Properties.Resources.String23);
                    }

                    string[] verDevice = deviceVersion.Version.Split(new char[] { '.', ',' });

                    // Only the major and minor parts are compared. For example, device 2.5 against
                    // schema 2.5 passes, while 2.4 raises the prompt. A firmware string without a
                    // separator makes verProgram[1] throw, and that error goes on to the outer
                    // handler.
                    if ((uint.Parse(verProgram[0]) != uint.Parse(verDevice[0])) ||
                        (uint.Parse(verProgram[1]) != uint.Parse(verDevice[1])))
                    {
                        // Запись в контроллер невозможна. Необходимо обновить внутреннее ПО устройства с версии 1.ZZ до 2.ZZ.
                        if (MessageBoxEx.Show(Application.Current.MainWindow, string.Format(Jalmenex.GeneralData.Properties.Resources.String24, deviceVersion.Version),
                            Properties.Resources.AppTitle, MessageBoxButton.YesNo, MessageBoxImage.Exclamation) == MessageBoxResult.No)
                        {
                            return;
                        }
                        // Для выявления необходимости перепрошивки устройства.
                        isDowngradeProgram = true;
                    }
                }
                catch (ProgrammableRelayException error)
                {
                    MessageBoxEx.Show(error.Message, Properties.Resources.AppTitle, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    return;
                }
                catch (NotSupportedException error)
                {
                    MessageBoxEx.Show(error.Message, Properties.Resources.AppTitle, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    return;
                }
                catch (Exception)
                {
                    // Any other exception is rethrown to the outer catch, which shows its message
                    // with the application title.
                    throw;
                }
                #endregion
                #endregion Compare Firmware Version
                #region Write
                var framesStream = new MemoryStream();
                // Generation and compiling use the current device and its architecture. The export
                // elements are cast to IBuilder for the compiler.
                var generator = new Generator(DeviceViewModel.Current, DeviceViewModel.Current.Architecture);
                // Создание программы.
                ProgramCode program = generator.CreateProgram();
                // Компиляция выполнения вычислений ПР.
                var compiler = new Compiler(program, null);
                using (var bufferStream = new MemoryStream())
                {
                    compiler.Compiling(new List<IBuilder>(ViewModelConfig.ExportElements.Cast<IBuilder>()), bufferStream);

                    #region FramesFormed
                    // Создает фреймы программы во входном потоке.
                    var frames = new Frames();
                    // Pads with 0xFF up to the next multiple of 8, and always to at least 8 bytes.
                    // For example, 13 compiled bytes get 3 padding bytes to make 16, and an empty
                    // buffer becomes eight 0xFF bytes.
                    while ((bufferStream.Length == 0) || (bufferStream.Length % 8 != 0))
                    {
                        bufferStream.WriteByte(0xFF);
                    }
                    // GetBuffer returns the whole internal array, which can be longer than the
                    // data, so the real length is passed separately.
                    frames.MakeFrames(DeviceViewModel.Current, bufferStream.GetBuffer(), (int)bufferStream.Length, new BinaryWriter(framesStream));

                    #endregion

                    // Загружает программу в устройство.
                    if (isDowngradeProgram)
                    {
                        MessageBoxEx.Show("Необходимо обновить внутреннее ПО устройства.", Properties.Resources.AppTitle, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    }
                    else
                    {
                        // The write runs only after scanning has stopped, from inside the
                        // StopScanning callback. The flag set first disables the write command for
                        // the whole operation.
                        DeviceViewModel.Device.StopScanning(new Action(() =>
                        {
                            isWritingProgram = true;
                            IsProgressVisibled = true;

                            #region Write program
                            // MakeFrames leaves the frame stream positioned at its end, so it is
                            // rewound before the device reads from it.
                            if (framesStream.Position != 0)
                            {
                                framesStream.Position = 0;
                            }
                            ValueProgress = 0;
                            string error = null;
                            // WriteProgram runs on a worker task. It reports progress through the
                            // callback and an error text through the captured out variable, which
                            // the continuation reads after the task ends.
                            Task.Factory.StartNew(() =>
                                {
                                    return this.DeviceViewModel.WriteProgram(framesStream, out error, (progress) => ValueProgress = progress);
                                })
                                .ContinueWith((task) =>
                                {
                                    framesStream.Dispose();
                                    IsProgressVisibled = false;
                                    // A faulted task wraps the real error in an
                                    // AggregateException, so the inner exception's message is
                                    // shown. A false result shows the error text that WriteProgram
                                    // returned.
                                    if (task.IsFaulted || !task.Result)
                                    {
                                        string message = task.IsFaulted ? task.Exception.InnerException.Message : error;
                                        Application.Current.Dispatcher.BeginInvoke(new Action(() => MessageBoxEx.Show(Application.Current.MainWindow, message, Properties.Resources.String12, MessageBoxButton.OK, MessageBoxImage.Exclamation)));
                                    }
                                    // The continuation waits five seconds on its worker thread
                                    // before scanning restarts, and the write command stays
                                    // disabled for that time.
                                    Thread.Sleep(5000);
                                    this.DeviceViewModel.Device.StartScanning();
                                    isWritingProgram = false;
                                    // The requery runs on the UI thread, so CanExecute is checked
                                    // again and the write button enables without waiting for user
                                    // input.
                                    Application.Current.Dispatcher.Invoke(new Action(() => CommandManager.InvalidateRequerySuggested()), System.Windows.Threading.DispatcherPriority.Background);
                                });
                            #endregion
                        }));
                    }
                }
                #endregion Write
            }
            catch (ProgrammableRelayException error)
            {
                MessageBoxEx.Show(error.Message, Properties.Resources.String12, MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
            catch (Exception error)
            {
                MessageBoxEx.Show(error.Message, Properties.Resources.AppTitle, MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
        }

        /// <summary>
        /// Writes an InnoSetup script for the configurator and the current project into the
        /// documents folder, then compiles it on a worker task. The callback runs on the UI thread
        /// and only after a successful compile. Folder and file-copy failures come out as
        /// InvalidOperationException, and calling it off the UI thread throws
        /// NotSupportedException.
        /// </summary>
        private void CreateSetup(Action callback = null)
        {
            // A cancelled or failed save stops the build, because the installer copies the project
            // file as it is on disk.
            if (!CheckIsModifiedAndSave(true)) return;
            ValueProgress = 0;
            // The progress bar is shown before the thread check, so a NotSupportedException from
            // the wrong thread leaves it visible.
            IsProgressVisibled = true;
            // Если данный метод вызывается не из основного потока - исключить.
            if (!Dispatcher.CheckAccess())
            {
                throw new NotSupportedException("Этот метод может вызываться только из основного потока.");
            }
            // The captured UI context is how the worker task and InnoSetup's completion callback
            // reach the UI later.
            var context = SynchronizationContext.Current;
            // InnoSetup calls this when the compile ends with a message and a result code. Zero
            // shows the message in a success style, any other code in an error style. The message
            // box is shown synchronously on the UI thread through the context.
            var inno = new InnoSetup((str, result) =>
            {
                ValueProgress = 100;
                IsProgressVisibled = false;
                context.Send((d) =>
                {
                    if (result == 0)
                    {
                        // Информация об успешной сборке установщика.
                        MessageBoxEx.Show("<Span Foreground='darkgreen'>" + str + "</Span>", Properties.Resources.AppTitle, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    }
                    else
                    {
                        MessageBoxEx.Show("<Span Foreground='firebrick'>" + str + "</Span>", Properties.Resources.AppTitle, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    }
                },
                null);
            });
            // All installer output lives in a fixed subfolder of the user's documents folder. It
            // is created here when missing, and each possible creation error is rethrown as
            // InvalidOperationException.
            string basePath = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), @"Редактор проектов JALMENEX Logic\");
            if (!Directory.Exists(basePath))
            {
                try
                {
                    Directory.CreateDirectory(basePath);
                }
                catch (IOException ioEx)
                {
                    throw new InvalidOperationException(Properties.Resources.String11, ioEx);
                }
                catch (UnauthorizedAccessException notAuthorizedEx)
                {
                    throw new InvalidOperationException(Properties.Resources.String11, notAuthorizedEx);
                }
                catch (ArgumentException argumentEx)
                {
                    throw new InvalidOperationException(Properties.Resources.String11, argumentEx);
                }
            }
            // The script takes the installer's file name. It is overwritten on each build and
            // written in Windows code page 1251.
            string strFileISS = Path.Combine(basePath, fileNameSetup + ".iss");
            using (var streamWriter = new StreamWriter(strFileISS, false, Encoding.GetEncoding(1251)))
            {
                // The writer objects add their script sections to the same stream in the order
                // they are created. Moving a call moves its section in the script.
                var setup = new InnoSetup.Setup(streamWriter, fileNameSetup);
                setup.InsertAppName(nameSetup, (nameSetup + " [" + versionSetup + "]"));
                setup.InsertDefaultDirName(nameSetup);
                setup.InsertDefaultGroupName(nameSetup);
                var language = new InnoSetup.Language(streamWriter);
                var files = new InnoSetup.Files(streamWriter);
                string baseDirectorySetup = AppDomain.CurrentDomain.BaseDirectory;
                files.InsertFile(Path.Combine(baseDirectorySetup, Properties.Resources.ConfiguratorFileName));
                // The project is copied to a fixed file next to the application, and that copy is
                // packaged into the Configurations folder. For a project that has never been
                // saved, fileProject is null and File.Copy throws ArgumentNullException, which the
                // filter below turns into the save-project error.
                var tempConfig = Path.Combine(baseDirectorySetup, @"config.owle");
                try
                {
                    File.Copy(fileProject, tempConfig, true);
                    files.InsertFile(tempConfig, "{app}\\Configurations", "uninsremovereadonly ignoreversion");
                }
                catch (Exception ex) when (ex is IOException || ex is ArgumentException || ex is UnauthorizedAccessException)
                {
                    throw new InvalidOperationException(Properties.Resources.String18, ex);
                }
                // These files are packaged from the application's own folder. When one is missing,
                // the InnoSetup compile fails, not this method.
                files.InsertFile(Path.Combine(baseDirectorySetup, @"ConfiguratorPR.exe.config"));
                files.InsertFile(Path.Combine(baseDirectorySetup, @"mapVersion.xml"));
                files.InsertFile(Path.Combine(baseDirectorySetup, @"Jalmenex.GeneralData.dll"), "{app}", "ignoreversion uninsremovereadonly uninsnosharedfileprompt sharedfile");
                files.InsertFile(Path.Combine(baseDirectorySetup, @"System.Windows.Interactivity.dll"), "{app}", "ignoreversion uninsremovereadonly uninsnosharedfileprompt sharedfile");
                files.InsertFile(Path.Combine(baseDirectorySetup, @"WPFToolkit.Extended.dll"), "{app}", "ignoreversion uninsremovereadonly uninsnosharedfileprompt sharedfile");
                files.InsertFile(Path.Combine(baseDirectorySetup, @"Jalmenex.Compiling.dll"), "{app}", "ignoreversion uninsremovereadonly uninsnosharedfileprompt sharedfile");
                files.InsertFile(Path.Combine(baseDirectorySetup, @"Jalmenex.ExternalData.dll"), "{app}", "ignoreversion uninsremovereadonly uninsnosharedfileprompt sharedfile");
                files.InsertFile(Path.Combine(baseDirectorySetup, @"Jalmenex.General.dll"), "{app}", "ignoreversion uninsremovereadonly uninsnosharedfileprompt sharedfile");
                files.InsertFile(Path.Combine(baseDirectorySetup, @"Jalmenex.ProgrammableRelay.dll"), "{app}", "ignoreversion uninsremovereadonly uninsnosharedfileprompt sharedfile");
                var tasks = new InnoSetup.Tasks(streamWriter);
                tasks.InsertTasks("desktop", "Создать иконку на Рабочем столе", bCheck: true);
                var icons = new InnoSetup.Icons(streamWriter);
                icons.InsertGroup(nameSetup, Properties.Resources.ConfiguratorFileName);
                icons.InsertDesktop("desktop", nameSetup, Properties.Resources.ConfiguratorFileName);
                var runs = new InnoSetup.Run(streamWriter);
                runs.InsertRun(Properties.Resources.ConfiguratorFileName);
                // The define and code blocks are raw text from the resources, written after the
                // generated sections.
                streamWriter.WriteLine(Properties.Resources.ScriptSetupDefine);
                var code = new InnoSetup.Code(streamWriter);
                code.InsertCode(Properties.Resources.ScriptSetupCode);
            }
            // Half the bar is reached once the script has been written. InnoSetup's completion
            // callback sets it to 100.
            ValueProgress = 50;
            // The compile runs off the UI thread. isCompiling disables CommandStartSetup while it
            // runs, and only a zero result clears isModifiedSetup, which disables CommandCompile.
            Task.Factory.StartNew(() =>
            {
                isCompiling = true;
                bool isCompiled = false;
                try
                {
                    if (inno.Compile(strFileISS) == 0)
                    {
                        isModifiedSetup = false;
                        isCompiled = true;
                    }
                }
                catch (System.ComponentModel.Win32Exception error)
                {
                    // When the compiler cannot be started, Win32Exception is raised. The message
                    // is shown synchronously on the UI thread, and the callback is skipped.
                    context.Send((d) => MessageBoxEx.Show(error.Message, Properties.Resources.AppTitle, MessageBoxButton.OK, MessageBoxImage.Exclamation), null);
                }
                isCompiling = false;
                if (callback != null && isCompiled)
                {
                    context.Send(new SendOrPostCallback((d) => callback()), null);
                }
            });
        }

        /// <summary>
        /// Проверяет при загрузке окна наличие обновлений конфигуратора.
        /// </summary>
        private void OnWindowLoaded()
        {
            // The update check is on unless the registry value says otherwise. A missing key or
            // value falls back to true. A value that is not a boolean string makes bool.Parse
            // throw.
            if (bool.Parse((string)Microsoft.Win32.Registry.GetValue(NativeMethods.KeyUserData, "IsUpdates", bool.TrueString) ?? bool.TrueString))
            {
                // The update configuration is loaded off the UI thread. Both outcomes go back
                // through the Dispatcher because they touch bound properties and show dialogs.
                Task.Factory.StartNew(() =>
                    {
                        var updater = new Jalmenex.Updater.LoaderOfUpdates("http://updates.example/softupdate/EditorProjectsLogic/", System.Windows.Forms.Application.UserAppDataPath);
                        updater.LoadConfigFileAsync(Jalmenex.Updater.Constants.ConfigFileName, (error) =>
                        {
                            // A load error is shown as a dark red status message, and no update
                            // prompt follows.
                            if (error != null)
                            {
                                Dispatcher.BeginInvoke(new Action(() =>
                                {
                                    StatusMessage = "<Run Foreground='DarkRed'>" + error.Message + "</Run>";
                                }));
                                return;
                            }
                            // ExistUpdates compares against the running application's folder. Only
                            // when it finds something is the user asked whether to start the
                            // updater.
                            if (updater.ExistUpdates(AppDomain.CurrentDomain.BaseDirectory))
                            {
                                this.Dispatcher.BeginInvoke(new Action(() =>
                                {
                                    if (MessageBoxEx.Show(Properties.Resources.String16, Properties.Resources.AppTitle, MessageBoxButton.YesNo, MessageBoxImage.Asterisk) == MessageBoxResult.Yes)
                                    {
                                        try
                                        {
                                            // Открыть загрузчик обновлений.
                                            System.Diagnostics.Process process = System.Diagnostics.Process.Start(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Updater.exe"), System.Diagnostics.Process.GetCurrentProcess().Id.ToString() + " \"http://updates.example/softupdate/EditorProjectsLogic/\"");
                                            // The updater gets the current process id and the
                                            // update address as arguments. The process handle is
                                            // released right away, and this application keeps
                                            // running.
                                            process.Dispose();
                                            return;
                                        }
                                        catch (System.ComponentModel.Win32Exception)
                                        {
                                            // The updater executable could not be started, so the
                                            // status line says so.
                                            this.StatusMessage = Properties.Resources.String17;
                                        }
                                    }
                                }), System.Windows.Threading.DispatcherPriority.Background);
                            }
                        });
                    });
            }
        }

        /// <summary>
        /// Ends search mode first, so that FilterParameters, finding find mode off, is free to
        /// remove the filter.
        /// </summary>
        private void OnCloseFilterParameters()
        {
            // Отключить режим поиска в списке.
            EnableModeFindParameterInList = false;
            // Отключает режим фильтрации списка.
            FilterParameters(this, null, null);
        }

        #region Filtered
        /// <summary>
        /// Глобальный метод представляющий фильтрацию списка parameters.
        /// </summary>
        /// <param name="viewModel"></param>
        /// <param name="funcErrors"></param>
        /// <param name="funcElement"></param>
        internal static void FilterParameters(MainWindowViewModel viewModel, Func<ParameterViewModel, bool> funcErrors, Func<ParameterViewModel, bool> funcElement)
        {
            System.Windows.Application.Current.MainWindow.Cursor = System.Windows.Input.Cursors.AppStarting;
            var viewSource = CollectionViewSource.GetDefaultView(viewModel.ViewModelConfig.Parameters);
            bool enabled = (funcElement != null || funcErrors != null);
            if (!enabled)
            {
                // Without predicates, both mode flags are cleared. An active search filter is
                // kept, because in find mode that filter belongs to TextFindParameter.
                viewModel.EnableModeErrorParameters = false;
                viewModel.EnableModeElementParameters = false;
                // Отключает фильтрацию если она была включена в режиме поиска.
                if ((viewSource.Filter != null) && !viewModel.EnableModeFindParameterInList)
                {
                    viewSource.Filter = null;
                }
            }
            else
            {
                // A parameter passes when it passes every predicate given. With errors on and
                // element off, only parameters with errors pass. With both on, only parameters
                // with errors on the given marker pass.
                viewSource.Filter = (obj) =>
                {
                    var param = obj as ParameterViewModel;
                    var resultErrors = funcErrors != null ? funcErrors(param) : true;
                    var resultElement = funcElement != null ? funcElement(param) : true;
                    if (!resultErrors)
                    {
                        return false;
                    }
                    return resultElement;
                };
                // The caption follows the active predicates: errors and element give the
                // contour-with-errors caption, only errors the errors caption, only element the
                // contour caption.
                viewModel.TextFilterParameters = (funcErrors != null) ? (funcElement != null) ? "Параметры контура с ошибками" : "Параметры с ошибками" : (funcElement != null) ? "Параметры контура" : string.Empty;
            }
            // The title is shown or hidden only when no search is active, because in find mode the
            // search owns the title and its counts caption.
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    if (!viewModel.EnableModeFindParameterInList)
                    {
                        viewModel.IsShowTitleFilter = enabled;
                    }
                    System.Windows.Application.Current.MainWindow.Cursor = null;
                }), System.Windows.Threading.DispatcherPriority.Background);
        }
        #endregion

        /// <summary>
        /// Toggles the filter to the parameters linked to the given marker, matched by reference,
        /// while keeping the errors filter if it is on. The flag is set after the call, because
        /// FilterParameters with no predicates clears both flags.
        /// </summary>
        private void OnFilterElementContour(object param)
        {
            EnableModeFindParameterInList = false;
            var show = !EnableModeElementParameters;
            FilterParameters(this,
                EnableModeErrorParameters ? (parameter) => parameter.HasError : (Func<ParameterViewModel, bool>)null,
                show ? (parameter) => Object.ReferenceEquals(parameter.VisualObject, param) : (Func<ParameterViewModel, bool>)null);
            EnableModeElementParameters = show;
        }

        /// <summary>
        /// Mirrors OnFilterElementContour: it toggles the errors predicate and keeps the element
        /// predicate only while element mode is on. For that predicate, param is compared with each
        /// parameter's VisualObject.
        /// </summary>
        private void OnFilterErrorParameters(object param)
        {
            EnableModeFindParameterInList = false;
            var show = !EnableModeErrorParameters;
            FilterParameters(this,
                show ? (parameter) => parameter.HasError : (Func<ParameterViewModel, bool>)null,
                EnableModeElementParameters ? (parameter) => Object.ReferenceEquals(parameter.VisualObject, param) : (Func<ParameterViewModel, bool>)null);
            EnableModeErrorParameters = show;
        }

        #region IDropHandler
        /// <summary>
        /// Returns true for any drop that carries a PropertyViewModel, even one already in use, so
        /// the drop counts as handled. Other data returns false. A new parameter joins the marker
        /// under the drop point, or a new marker is created there.
        /// </summary>
        public bool Drop(System.Windows.IDataObject data, DragEventArgs e)
        {
            if (data.GetDataPresent(typeof(PropertyViewModel)))
            {
                var property = data.GetData(typeof(PropertyViewModel)) as PropertyViewModel;
                if (!property.IsUsed)
                {
                    try
                    {
                        var parameter = ViewModelConfig.AddNewParameter(property);
                        property.IsUsed = true;
                        // The drop point is taken relative to the canvas, so the hit test and a
                        // new marker's position share the same coordinates.
                        var point = e.GetPosition(canvas);
                        var result = VisualTreeHelper.HitTest(canvas, point);
                        var visual = result.VisualHit.FindParent<Marker>();
                        // FindParent walks up from the element that was hit, so dropping on any
                        // child of a marker counts as dropping on that marker.
                        if (visual != null)
                        {
                            parameter.VisualObject = visual;
                            visual.Parameters.Add(parameter);
                        }
                        else
                        {
                            // InsertMarker is expected to link the parameter itself. Here only the
                            // Modified hook is added, the same hook OpenDocument adds to loaded
                            // markers.
                            visual = canvas.InsertMarker(point, parameter);
                            visual.Modified += (d, ea) => IsModified = true;
                        }
                    }
                    catch (NotSupportedException error)
                    {
                        MessageBoxEx.Show(Application.Current.MainWindow, error.Message, Properties.Resources.AppTitle, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    }
                    // The drag hint is cleared once the drop has been handled, whether the add
                    // succeeded or was rejected.
                    TextHelpDragDrop = null;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Updates the hint text while dragging, depending on whether the pointer is over an
        /// existing marker. Drags the target has already refused, with no allowed effect, leave the
        /// hint unchanged.
        /// </summary>
        public void DragOver(DragEventArgs e)
        {
            if (e.Effects == System.Windows.DragDropEffects.None)
            {
                return;
            }
            var point = e.GetPosition(canvas);
            var result = VisualTreeHelper.HitTest(canvas, point);
            var visual = result.VisualHit.FindParent<Marker>();
            TextHelpDragDrop = visual != null ? "Добавить параметр к уже существующему графическому объекту" : "Установить новый графический объект";
        }

        public void DragLeave(DragEventArgs e)
        {
            TextHelpDragDrop = null;
        }
        #endregion
    }
}
