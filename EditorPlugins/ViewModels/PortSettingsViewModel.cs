using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;
using Jalmenex.GeneralData;

namespace EditorPlugins.ViewModels
{
    /// <summary>
    /// Модель представления окна настроек порта.
    /// </summary>
    internal sealed class PortSettingsViewModel : BaseViewModel
    {
        /// <summary>
        /// Инициализирует модель: настройки берутся из модели устройства, список портов — из системы.
        /// </summary>
        /// <param name="deviceViewModel">Модель устройства программируемого реле.</param>
        public PortSettingsViewModel(DeviceViewModel deviceViewModel)
        {
            this.DeviceViewModel = deviceViewModel;
            var list = new ArrayList();
            // ScanPort fills an untyped list, so Cast<string> throws InvalidCastException if any
            // entry is not a string.
            Device.ScanPort(list);
            this.PortNames = list.Cast<string>().ToList();
            this.CommandOk = new BaseCommand(this.OnOk, null);
        }

        /// <summary>
        /// Возвращает модель устройства, настройки которой редактируются.
        /// </summary>
        public DeviceViewModel DeviceViewModel { get; }

        /// <summary>
        /// Возвращает имена найденных портов.
        /// </summary>
        public List<string> PortNames { get; }

        /// <summary>
        /// Возвращает элементы списка скоростей.
        /// </summary>
        public List<ComboBoxItem> BaudRates
        {
            // Each read calls GetComboBoxItems again rather than keeping one list.
            get { return NativeMethods.GetComboBoxItems(typeof(BaudRate)); }
        }

        /// <summary>
        /// Возвращает элементы списка количества бит данных.
        /// </summary>
        public List<ComboBoxItem> DataBitsSource
        {
            get { return NativeMethods.GetComboBoxItems(typeof(DataBits)); }
        }

        /// <summary>
        /// Возвращает элементы списка контроля четности.
        /// </summary>
        public List<ComboBoxItem> ParitySource
        {
            get { return NativeMethods.GetComboBoxItems(typeof(Parity)); }
        }

        /// <summary>
        /// Возвращает элементы списка количества стоп-битов.
        /// </summary>
        public List<ComboBoxItem> StopBitsSource
        {
            get { return NativeMethods.GetComboBoxItems(typeof(StopBits)); }
        }

        /// <summary>
        /// Возвращает команду применения настроек; параметр — окно (<see cref="IWindow"/>), закрываемое с результатом <see langword="true"/>.
        /// </summary>
        public ICommand CommandOk { get; }

        private void OnOk(object window)
        {
            // Settings are applied to the device model first, and the values stored below are read
            // back from it, so they match what was applied.
            this.DeviceViewModel.AplySettings();
            // Имя порта сохраняет главное окно после закрытия диалога.
            Properties.Settings.Default.BaudRate = (int)this.DeviceViewModel.BaudRate;
            // Each enum is stored as its underlying number; for BaudRate, Baud9600 is saved as
            // 9600.
            Properties.Settings.Default.DataBits = (int)this.DeviceViewModel.DataBits;
            Properties.Settings.Default.Parity = (int)this.DeviceViewModel.Parity;
            Properties.Settings.Default.StopBits = (int)this.DeviceViewModel.StopBits;
            ((IWindow)window).DialogResult = true;
        }
    }
}
