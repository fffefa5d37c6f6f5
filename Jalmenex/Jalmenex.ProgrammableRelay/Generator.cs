namespace Jalmenex.ProgrammableRelay
{
    /// <summary>
    /// Создаёт программу для устройства. Заголовок программы (5 байт):
    /// 'J', 'X' (0x4A, 0x58) — признак программы; LoaderDeviceVersion устройства (ushort, little-endian); архитектура (1 байт, значение <see cref="Architecture"/>).
    /// </summary>
    public class Generator
    {
        private readonly DeviceDescription device;
        private readonly Architecture architecture;

        /// <summary>
        /// Инициализирует генератор для устройства и архитектуры.
        /// </summary>
        /// <param name="device">Устройство, для которого создаётся программа.</param>
        /// <param name="architecture">Архитектура устройства.</param>
        public Generator(DeviceDescription device, Architecture architecture)
        {
            this.device = device;
            this.architecture = architecture;
        }

        /// <summary>
        /// Создаёт программу, начатую заголовком.
        /// </summary>
        /// <returns>Образ программы с заголовком.</returns>
        public ProgramCode CreateProgram()
        {
            var program = new ProgramCode();
            program.Writer.Write((byte)'J');
            program.Writer.Write((byte)'X');
            program.Writer.Write(this.device.LoaderDeviceVersion);
            program.Writer.Write((byte)this.architecture);
            return program;
        }
    }
}
