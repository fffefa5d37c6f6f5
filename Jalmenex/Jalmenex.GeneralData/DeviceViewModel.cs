using System;
using System.Collections.Generic;
using System.IO;
using Jalmenex.ProgrammableRelay;

namespace Jalmenex.GeneralData
{
    /// <summary>
    /// Модель представления устройства программируемого реле: настройки порта, найденное устройство, запись программы.
    /// </summary>
    public class DeviceViewModel : BaseViewModel
    {
        // Измененные, но еще не переданные устройству настройки (null — не менялась).
        private string portName;
        private BaudRate? baudRate;
        private DataBits? dataBits;
        private Parity? parity;
        private StopBits? stopBits;
        private bool isModified;
        private string name;
        private DeviceDescription current;
        private List<VersionSchema> mapVersions;

        /// <summary>
        /// Инициализирует модель с новым устройством.
        /// </summary>
        public DeviceViewModel()
        {
            this.Device = new Device();
        }

        /// <summary>
        /// Возвращает устройство.
        /// </summary>
        public Device Device { get; }

        /// <summary>
        /// Возвращает или устанавливает имя последовательного порта.
        /// </summary>
        public string PortName
        {
            get
            {
                return this.portName ?? this.Device.PortName;
            }

            set
            {
                this.portName = value;
                this.OnPropertyChanged(() => this.PortName);
                this.IsModified = true;
            }
        }

        /// <summary>
        /// Возвращает или устанавливает скорость порта.
        /// </summary>
        public BaudRate BaudRate
        {
            get
            {
                return this.baudRate ?? this.Device.BaudRate;
            }

            set
            {
                this.baudRate = value;
                this.OnPropertyChanged(() => this.BaudRate);
                this.IsModified = true;
            }
        }

        /// <summary>
        /// Возвращает или устанавливает количество бит данных.
        /// </summary>
        public DataBits DataBits
        {
            get
            {
                return this.dataBits ?? this.Device.DataBits;
            }

            set
            {
                this.dataBits = value;
                this.OnPropertyChanged(() => this.DataBits);
                this.IsModified = true;
            }
        }

        /// <summary>
        /// Возвращает или устанавливает контроль четности.
        /// </summary>
        public Parity Parity
        {
            get
            {
                return this.parity ?? this.Device.Parity;
            }

            set
            {
                this.parity = value;
                this.OnPropertyChanged(() => this.Parity);
                this.IsModified = true;
            }
        }

        /// <summary>
        /// Возвращает или устанавливает количество стоп-битов.
        /// </summary>
        public StopBits StopBits
        {
            get
            {
                return this.stopBits ?? this.Device.StopBits;
            }

            set
            {
                this.stopBits = value;
                this.OnPropertyChanged(() => this.StopBits);
                this.IsModified = true;
            }
        }

        /// <summary>
        /// Возвращает флаг: настройки порта изменены и еще не переданы устройству.
        /// </summary>
        public bool IsModified
        {
            get
            {
                return this.isModified;
            }

            private set
            {
                this.isModified = value;
                this.OnPropertyChanged(() => this.IsModified);
            }
        }

        /// <summary>
        /// Возвращает описание найденного устройства или <see langword="null"/>.
        /// </summary>
        public DeviceDescription Current
        {
            get { return this.current; }
        }

        /// <summary>
        /// Возвращает или устанавливает отображаемое имя устройства.
        /// </summary>
        public string Name
        {
            get
            {
                return this.name;
            }

            set
            {
                this.name = value;
                this.OnPropertyChanged(() => this.Name);
            }
        }

        /// <summary>
        /// Возвращает версии прошивок для кодов загрузчика (из mapVersion.xml в папке программы).
        /// </summary>
        public List<VersionSchema> MapVersions
        {
            get
            {
                return this.mapVersions ?? (this.mapVersions = VersionSchema.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "mapVersion.xml")));
            }
        }

        /// <summary>
        /// Передает измененные настройки порта устройству.
        /// </summary>
        public void AplySettings()
        {
            this.Device.PortName = this.PortName;
            this.Device.BaudRate = this.BaudRate;
            this.Device.DataBits = this.DataBits;
            this.Device.Parity = this.Parity;
            this.Device.StopBits = this.StopBits;
            this.portName = null;
            this.baudRate = null;
            this.dataBits = null;
            this.parity = null;
            this.stopBits = null;
            this.IsModified = false;
        }

        /// <summary>
        /// Устанавливает найденное устройство.
        /// </summary>
        /// <param name="device">Описание устройства или <see langword="null"/>, если устройство не найдено.</param>
        public void SetCurrentDevice(DeviceDescription device)
        {
            this.current = device;
            this.OnPropertyChanged(() => this.Current);
        }

        /// <summary>
        /// Обновляет выбор порта после заполнения списка портов.
        /// </summary>
        public void UpdatePortName()
        {
            this.OnPropertyChanged(() => this.PortName);
        }

        /// <summary>
        /// Закрывает устройство.
        /// </summary>
        public void CloseDevice()
        {
            this.Device.Close();
        }

        /// <summary>
        /// Записывает программу в устройство.
        /// </summary>
        /// <param name="frames">Поток фреймов программы.</param>
        /// <param name="error">Текст ошибки или <see langword="null"/>.</param>
        /// <param name="progress">Получает ход записи от 0 до 100.</param>
        /// <returns>Значение <see langword="true"/>, если программа записана.</returns>
        public bool WriteProgram(Stream frames, out string error, Action<decimal> progress)
        {
            return this.Device.WriteProgram(frames, out error, progress);
        }
    }
}
