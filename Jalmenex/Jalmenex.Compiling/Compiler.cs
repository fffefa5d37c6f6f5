using System.Collections.Generic;
using System.IO;
using Jalmenex.ProgrammableRelay;

namespace Jalmenex.Compiling
{
    /// <summary>
    /// Собирает программу: записывает в образ каждую часть по порядку, затем признак конца программы — байт 0x00.
    /// Если задан листинг, для каждой части в него пишется строка "адрес(4 hex) длина имя".
    /// </summary>
    public class Compiler
    {
        private readonly ProgramCode program;
        private readonly TextWriter listing;

        /// <summary>
        /// Инициализирует компилятор программы.
        /// </summary>
        /// <param name="program">Образ программы, начатый заголовком.</param>
        /// <param name="listing">Листинг сборки; null — без листинга.</param>
        public Compiler(ProgramCode program, TextWriter listing)
        {
            this.program = program;
            this.listing = listing;
        }

        /// <summary>
        /// Записывает части в образ программы и образ — в поток.
        /// </summary>
        /// <param name="builders">Части программы.</param>
        /// <param name="stream">Поток, в который записывается образ.</param>
        public void Compiling(IList<IBuilder> builders, Stream stream)
        {
            foreach (IBuilder builder in builders)
            {
                int start = this.program.Length;
                builder.Build(this.program);
                this.program.Writer.Flush();
                this.listing?.WriteLine("{0:X4} {1} {2}", start, this.program.Length - start, builder);
            }

            this.program.Writer.Write((byte)0x00);
            this.program.WriteTo(stream);
        }
    }
}
