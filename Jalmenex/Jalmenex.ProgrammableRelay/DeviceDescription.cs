using System;

namespace Jalmenex.ProgrammableRelay
{
    /// <summary>
    /// Описание программируемого реле: имя, версия загрузчика и архитектура.
    /// </summary>
    [Serializable]
    public class DeviceDescription
    {
        /// <summary>
        /// Инициализирует пустое описание устройства.
        /// </summary>
        public DeviceDescription()
        {
        }

        /// <summary>
        /// Возвращает или устанавливает имя устройства.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Возвращает или устанавливает версию загрузчика устройства (например, 0xDE88, 0xDC88).
        /// </summary>
        public ushort LoaderDeviceVersion { get; set; }

        /// <summary>
        /// Возвращает или устанавливает архитектуру устройства.
        /// </summary>
        public Architecture Architecture { get; set; }

        /// <summary>
        /// Возвращает копию описания.
        /// </summary>
        public DeviceDescription Clone()
        {
            return (DeviceDescription)this.MemberwiseClone();
        }
    }
}
