using System.IO;

namespace Jalmenex.ProgrammableRelay
{
    /// <summary>
    /// Делит образ программы на кадры загрузчика. Кадр (11 байт): адрес данных в образе (ushort, little-endian),
    /// 8 байт данных, контрольная сумма — младший байт суммы 10 предыдущих байт кадра.
    /// </summary>
    public class Frames
    {
        /// <summary>
        /// Размер кадра в байтах.
        /// </summary>
        public const int FrameSize = 11;

        /// <summary>
        /// Записывает кадры образа по порядку адресов.
        /// </summary>
        /// <param name="device">Устройство, для которого записываются кадры.</param>
        /// <param name="buffer">Буфер с образом.</param>
        /// <param name="length">Длина образа (кратна 8, не больше 65536 байт).</param>
        /// <param name="writer">Средство записи кадров.</param>
        public void MakeFrames(DeviceDescription device, byte[] buffer, int length, BinaryWriter writer)
        {
            if (length % 8 != 0 || length > 0x10000)
            {
                throw new ProgrammableRelayException("Размер программы (" + length + " байт) не подходит для устройства " + device.Name + ".");
            }

            for (int address = 0; address < length; address += 8)
            {
                int sum = (address & 0xFF) + (address >> 8);
                for (int i = 0; i < 8; i++)
                {
                    sum += buffer[address + i];
                }

                writer.Write((ushort)address);
                writer.Write(buffer, address, 8);
                writer.Write((byte)sum);
            }

            writer.Flush();
        }
    }
}
