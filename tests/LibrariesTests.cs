/*
 * Checks the program image path end to end: elements built from typed properties pass through
 * Generator and Compiler, and the result is padded with 0xFF to a multiple of 8. Each property's
 * value is then located inside the image by its Guid. One test reads every value back at its width
 * and confirms that a changed value alters only its own bytes. Another slices the image into
 * checksummed frames, and a theory feeds values the compiler must refuse. All tests share one
 * static device description.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Jalmenex.Compiling;
using Jalmenex.Compiling.Export;
using Jalmenex.General;
using Jalmenex.ProgrammableRelay;
using Xunit;

namespace Jalmenex.Tests
{
    /// <summary>
    /// Тесты библиотек Jalmenex.General, Jalmenex.ProgrammableRelay и Jalmenex.Compiling по пути записи программы в 001 и 002.
    /// </summary>
    public class LibrariesTests
    {
        /// <summary>
        /// The header and frame assertions below rely on this device, and its LoaderDeviceVersion
        /// appears in the image low byte first (0x88, 0xDE).
        /// </summary>
        private static readonly DeviceDescription Device = new DeviceDescription { Name = "ПР", LoaderDeviceVersion = 0xDE88, Architecture = Architecture.Bit16 };

        /// <summary>
        /// Name is set equal to Type, and every call draws a fresh Guid, so ValueOffset can tell
        /// properties apart by Guid alone even when two share a type.
        /// </summary>
        private static ExportProperty Property(string type, object value, KeyValuePair<string, object>[] values = null)
        {
            return new ExportProperty { UniqueId = Guid.NewGuid(), Name = type, Type = type, Value = value, Values = values };
        }

        // Как OnWriteProgram: Generator → Compiler(program, null/листинг) → дополнение 0xFF до кратного 8.
        private static byte[] Compile(IList<ExportElement> elements, TextWriter listing = null)
        {
            var program = new Generator(Device, Device.Architecture).CreateProgram();
            using (var stream = new MemoryStream())
            {
                new Compiler(program, listing).Compiling(elements.Cast<IBuilder>().ToList(), stream);
                // The condition is also true for an empty stream, so even an empty program yields
                // 8 bytes of 0xFF; a 187-byte program grows to 192.
                while (stream.Length == 0 || stream.Length % 8 != 0)
                {
                    stream.WriteByte(0xFF);
                }

                return stream.ToArray();
            }
        }

        // Смещение значения свойства в образе: после его UniqueId и байта вида.
        private static int ValueOffset(byte[] image, ExportProperty property)
        {
            byte[] id = property.UniqueId.ToByteArray();
            // A plain byte-by-byte scan for the 16 bytes of Guid.ToByteArray, where the first
            // match wins and a missing Guid ends in the exception below instead of a bogus offset.
            for (int i = 0; i + id.Length <= image.Length; i++)
            {
                if (image.Skip(i).Take(id.Length).SequenceEqual(id))
                {
                    // Skips the Guid and the one kind byte, e.g. a Guid found at 40 puts the value
                    // at 57.
                    return i + id.Length + 1;
                }
            }

            throw new InvalidOperationException("Свойство не найдено в образе.");
        }

        [Fact]
        public void ImageCarriesEachValueAndAChangedValueChangesOnlyItsBytes()
        {
            var days = new DayWeekLogic { Monday = true, Sunday = true };
            var items = new[] { new KeyValuePair<string, object>("Медленно", 1), new KeyValuePair<string, object>("Быстро", 2) };
            var properties = new[]
            {
                Property("System.Int32", 1234),
                Property("System.Int64", 5000000000L),
                Property("System.Single", 2.5f),
                Property("System.TimeSpan", TimeSpan.FromSeconds(90)),
                Property(typeof(ClockValue).AssemblyQualifiedName, new ClockValue(7, 45)),
                Property(typeof(DayWeekLogic).AssemblyQualifiedName, days),
                Property(typeof(DayOfWeek).AssemblyQualifiedName, DayOfWeek.Friday),
                Property("Скорость", "Быстро", items),
            };
            var element = new ExportElement("Таймер", false, properties);
            var listing = new StringWriter();

            byte[] image = Compile(new[] { element }, listing);

            // After the device version come 16, 0x01 and 12, where 12 matches the UTF-8 byte count
            // of the six Cyrillic letters of the element name.
            Assert.Equal(new byte[] { (byte)'J', (byte)'X', 0x88, 0xDE, 16, 0x01, 12 }, image.Take(7).ToArray());
            // Листинг: адрес 5 (после заголовка), длина 1 + 1 + 12 (имя) + 1 + 8 * (16 + 1) + 31 (значения), имя.
            Assert.Equal("0005 182 Таймер", listing.ToString().Trim());
            // The 31 value bytes counted in the listing are these widths read back in order: 4 + 8
            // + 4 + 4 + 2 + 1 + 4 + 4.
            Assert.Equal(1234, BitConverter.ToInt32(image, ValueOffset(image, properties[0])));
            Assert.Equal(5000000000L, BitConverter.ToInt64(image, ValueOffset(image, properties[1])));
            Assert.Equal(2.5f, BitConverter.ToSingle(image, ValueOffset(image, properties[2])));
            // A TimeSpan is stored as whole milliseconds in four bytes, so 90 s reads back as
            // 90000.
            Assert.Equal(90000, BitConverter.ToInt32(image, ValueOffset(image, properties[3])));
            Assert.Equal(new byte[] { 7, 45 }, image.Skip(ValueOffset(image, properties[4])).Take(2).ToArray());
            // Monday and Sunday together give 0x41, two set bits packed into a single byte.
            Assert.Equal(0x41, image[ValueOffset(image, properties[5])]);
            // DayOfWeek.Friday has the value 5 in .NET and is stored as a four-byte integer.
            Assert.Equal(5, BitConverter.ToInt32(image, ValueOffset(image, properties[6])));
            // The chosen name is stored by its position in Values: "Быстро" is item 1, not its
            // paired value 2.
            Assert.Equal(1, BitConverter.ToInt32(image, ValueOffset(image, properties[7])));
            // The byte right after the choice's four bytes is expected to be zero.
            Assert.Equal(0, image[ValueOffset(image, properties[7]) + 4]);

            // Параметр конфигуратора изменил значение: меняются только байты этого значения.
            properties[3].Value = TimeSpan.FromSeconds(91);
            // The image is recompiled without a listing and compared position by position, so any
            // shift of later data would show up as differences outside the four TimeSpan bytes.
            byte[] changed = Compile(new[] { element });
            int offset = ValueOffset(image, properties[3]);
            var differing = Enumerable.Range(0, image.Length).Where(i => image[i] != changed[i]).ToList();
            Assert.Equal(image.Length, changed.Length);
            Assert.NotEmpty(differing);
            // Every differing index must lie within the four value bytes; 91000 and 90000 differ
            // only in their low bytes.
            Assert.All(differing, i => Assert.InRange(i, offset, offset + 3));
            Assert.Equal(91000, BitConverter.ToInt32(changed, offset));
        }

        [Fact]
        public void FramesCarryTheWholeImageWithAddressesAndChecksums()
        {
            // Compile has already padded this one-element image, so its length is a multiple of 8.
            byte[] image = Compile(new[] { new ExportElement("Реле", true, new[] { Property("System.Int32", -1) }) });
            var stream = new MemoryStream();

            new Frames().MakeFrames(Device, image, image.Length, new BinaryWriter(stream));

            byte[] frames = stream.ToArray();
            // Each 8-byte block of the image becomes one frame of Frames.FrameSize bytes.
            Assert.Equal(image.Length / 8 * Frames.FrameSize, frames.Length);
            for (int n = 0; n < image.Length / 8; n++)
            {
                byte[] frame = frames.Skip(n * Frames.FrameSize).Take(Frames.FrameSize).ToArray();
                // Each frame holds a little-endian 16-bit address equal to the block's offset,
                // then the 8 data bytes, then at index 10 the low byte of the sum of the first ten
                // bytes.
                Assert.Equal(n * 8, BitConverter.ToUInt16(frame, 0));
                Assert.Equal(image.Skip(n * 8).Take(8), frame.Skip(2).Take(8));
                Assert.Equal((byte)frame.Take(10).Sum(b => b), frame[10]);
            }

            // A length one short of a multiple of 8 is refused with ProgrammableRelayException.
            Assert.Throws<ProgrammableRelayException>(() => new Frames().MakeFrames(Device, image, image.Length - 1, new BinaryWriter(stream)));
        }

        /// <summary>
        /// Each case is a value Compile must refuse: text for an Int32, an Int64 beyond Int32
        /// range, a String type, a null Single, 30 days (2,592,000,000 ms, above Int32.MaxValue
        /// 2,147,483,647, so it no longer fits the four-byte millisecond form), and a choice name
        /// absent from Values.
        /// </summary>
        public static IEnumerable<object[]> UnwritableValues()
        {
            yield return new object[] { Property("System.Int32", "много") };
            yield return new object[] { Property("System.Int32", 5000000000L) };
            yield return new object[] { Property("System.String", "текст") };
            yield return new object[] { Property("System.Single", null) };
            yield return new object[] { Property("System.TimeSpan", TimeSpan.FromDays(30)) };
            yield return new object[] { Property("Режим", "Нет такого", new[] { new KeyValuePair<string, object>("Авто", 0) }) };
        }

        [Theory]
        [MemberData(nameof(UnwritableValues))]
        public void UnwritableValueIsRefused(ExportProperty property)
        {
            // The exception must come out of Compile itself, and no partial image is inspected.
            Assert.Throws<ProgrammableRelayException>(() => Compile(new[] { new ExportElement("Элемент", false, new[] { property }) }));
        }
    }
}
