using System.IO;

namespace Jalmenex.ProgrammableRelay
{
    /// <summary>
    /// Образ программы для устройства, собираемый по порядку байт за байтом; начинается с заголовка (см. <see cref="Generator"/>).
    /// Многобайтные значения пишутся в порядке little-endian.
    /// </summary>
    public class ProgramCode
    {
        private readonly MemoryStream image = new MemoryStream();

        internal ProgramCode()
        {
            this.Writer = new BinaryWriter(this.image);
        }

        /// <summary>
        /// Возвращает средство записи в конец образа.
        /// </summary>
        public BinaryWriter Writer { get; }

        /// <summary>
        /// Возвращает текущую длину образа в байтах.
        /// </summary>
        public int Length
        {
            get { return (int)this.image.Length; }
        }

        /// <summary>
        /// Записывает весь образ в поток.
        /// </summary>
        /// <param name="stream">Поток назначения.</param>
        public void WriteTo(Stream stream)
        {
            this.Writer.Flush();
            this.image.WriteTo(stream);
        }
    }
}
