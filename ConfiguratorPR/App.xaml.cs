namespace ConfiguratorPR
{
    using System.Windows;
    using ConfiguratorPR.ViewModels;
    using Jalmenex.GeneralData;

    /// <summary>
    /// Приложение конфигуратора программируемого реле.
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Создает главное окно с его моделью представления и показывает его.
        /// </summary>
        /// <param name="sender">Источник события.</param>
        /// <param name="e">Данные о событии.</param>
        private void OnStartup(object sender, StartupEventArgs e)
        {
            var viewModel = new MainWindowViewModel();
            var window = (Views.MainWindow)BaseViewModel.GetWindowInstance<Views.MainWindow>(viewModel);
            // The project file is opened only once the window has loaded, because opening needs
            // the canvas and configuration set when the view model is attached.
            window.Loaded += (s, args) => viewModel.CommandLoaded.Execute(null);
            this.MainWindow = window;
            window.Show();
        }
    }
}
