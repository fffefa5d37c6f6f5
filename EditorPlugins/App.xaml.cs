namespace EditorPlugins
{
    using System.Windows;
    using EditorPlugins.ViewModels;
    using Jalmenex.GeneralData;
    using Microsoft.Win32;

    /// <summary>
    /// Приложение редактора проектов.
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Создает раздел реестра настроек пользователя, главное окно с его моделью представления и показывает его.
        /// </summary>
        /// <param name="sender">Источник события.</param>
        /// <param name="e">Данные о событии.</param>
        private void OnStartup(object sender, StartupEventArgs e)
        {
            // Без раздела Registry.GetValue вернет null, и проверка обновлений при загрузке окна не сможет прочесть флаг.
            string key = NativeMethods.KeyUserData;
            // Cuts off the root name before the first backslash, e.g. "HKEY_CURRENT_USER\A\B"
            // gives "A\B". With no backslash the whole key is used.
            Registry.CurrentUser.CreateSubKey(key.Substring(key.IndexOf('\\') + 1)).Dispose();
            var viewModel = new MainWindowViewModel();
            // Модель устройства получает имя порта из настроек как еще не примененное: передать его устройству (в 001 это делает сам getter).
            viewModel.DeviceViewModel.AplySettings();
            var window = (Views.MainWindow)BaseViewModel.GetWindowInstance<Views.MainWindow>(viewModel);
            // Subscribed before Show so the Loaded event is not missed.
            window.Loaded += (s, args) => viewModel.CommandLoaded.Execute(null);
            this.MainWindow = window;
            window.Show();
        }
    }
}
