using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using Jalmenex.Compiling.Export;
using Jalmenex.General;
using Jalmenex.GeneralData;
using Jalmenex.GeneralData.Helpers;
using Jalmenex.ProgrammableRelay;
using Xunit;

namespace Jalmenex.Tests
{
    /// <summary>
    /// Тесты данных Jalmenex.GeneralData: файл проекта, типы параметров, карта версий.
    /// </summary>
    public class GeneralDataTests
    {
        /// <summary>
        /// With null text, only a unique path is returned and no file is created.
        /// </summary>
        private static string TempFile(string text = null)
        {
            var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".owle");
            if (text != null)
            {
                File.WriteAllText(file, text);
            }

            return file;
        }

        [Fact]
        public void ProjectFileRoundTripsObjectAndBinarySections()
        {
            var user = new UserType { Name = "Режим", UserValuePairs = new[] { new ItemDictionary<string, string> { Key = "auto", Value = "Авто" } } };
            var parameters = new List<Parameter>
            {
                new Parameter("Уставка", 1) { Value = 5, MinValue = 0, MaxValue = 10, TypeParameter = new IntegerType(), IdExportParameter = Guid.NewGuid() },
                new Parameter("Включение", 2) { Value = new ClockValue(7, 45), DefaultValue = new ClockValue(8, 0), TypeParameter = new ClockType() },
                new Parameter("Задержка", 3) { Value = TimeSpan.FromSeconds(90), MaxValue = TimeSpan.FromHours(1), TypeParameter = new TimeType() },
                new Parameter("Коэффициент", 4) { Value = 0.1f },
                new Parameter("Режим", 5) { Value = "auto", TypeParameter = user },
                new Parameter("Архитектура", 6) { Value = Architecture.Bit16, TypeParameter = new EnumType() },
            };
            var elements = new List<ExportElement> { new ExportElement("Таймер", false, new[] { new ExportProperty { Name = "T", Type = "System.Int32", Value = 3 },
                new ExportProperty { UniqueId = Guid.NewGuid(), Values = new[] { new KeyValuePair<string, object>("a", 1) }, MinValue = TimeSpan.Zero, MaxValue = new ClockValue(1, 2), Value = Architecture.Bit8, DefaultValue = new DayWeekLogic() } }) };
            var file = TempFile();
            try
            {
                // Saved with ClockValue as an extra known type, then read back below with fewer
                // known types.
                using (var manager = new SerializationManager(typeof(List<Parameter>), typeof(ClockValue)))
                {
                    // The binary section does not depend on the list of known types.
                    var binary = new Section("ExportElements");
                    binary.SerializeDataAsBinary(elements);
                    manager.Sections.Add(binary);
                    manager.Sections.Add(new Section("Parameters", parameters));
                    manager.Sections.Add(new Section("DeviceDescription", null));
                    manager.Sections.Add(new Section("Device", new DeviceDescription { Name = "PR", Architecture = Architecture.Bit8 }));
                    manager.SaveToFile(file);
                }

                // Как ConfiguratorPR: читает с меньшим списком известных типов; раздел неизвестного типа не читается.
                using (var manager = new SerializationManager(typeof(List<Parameter>)))
                {
                    manager.LoadFromFile(file);
                    // Section names and order survive, even for sections whose object is not read.
                    Assert.Equal(new[] { "ExportElements", "Parameters", "DeviceDescription", "Device" }, manager.Sections.Select(s => s.Name));
                    var properties = manager.Sections[0].DeserializeDataAsBinary<List<ExportElement>>()[0].GetParameters();
                    Assert.Equal(3, properties[0].Value);
                    Assert.Equal(new ClockValue(1, 2), properties[1].MaxValue);
                    // A section saved as null stays null.
                    Assert.Null(manager.Sections[2].Object);
                    // DeviceDescription is not a known type for this reader, so the section reads
                    // as null instead of failing.
                    Assert.Null(manager.Sections[3].Object);

                    var loaded = (List<Parameter>)manager.Sections[1].Object;
                    Assert.Equal(parameters.Select(p => p.Value), loaded.Select(p => p.Value));
                    Assert.Equal(parameters.Select(p => p.Name), loaded.Select(p => p.Name));
                    Assert.Equal(parameters[0].IdExportParameter, loaded[0].IdExportParameter);
                    // Bounds keep their own types: 10 comes back as an int.
                    Assert.Equal(10, loaded[0].MaxValue);
                    Assert.Equal(new ClockValue(8, 0), loaded[1].DefaultValue);
                    Assert.Equal(TimeSpan.FromHours(1), loaded[2].MaxValue);
                    Assert.IsType<TimeType>(loaded[2].TypeParameter);
                    Assert.Equal("auto", ((UserType)loaded[4].TypeParameter).UserValuePairs.Single().Key);
                }
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void UnreadableFilesAndBadBinaryDataGiveTheExceptionsCallersCatch()
        {
            // Loading a path that was never created fails with InvalidOperationException.
            Assert.Throws<InvalidOperationException>(() => new SerializationManager().LoadFromFile(TempFile()));

            var corrupt = TempFile("PK\u0003\u0004 не XML");
            var badBinary = TempFile("<Project><Section Name=\"ExportElements\" Binary=\"true\">AAECAwQF</Section></Project>");
            var unknown = TempFile();
            try
            {
                // Text that is not XML also fails with InvalidOperationException.
                Assert.Throws<InvalidOperationException>(() => new SerializationManager().LoadFromFile(corrupt));

                var manager = new SerializationManager();
                manager.LoadFromFile(badBinary);
                // The XML is readable, but its binary payload is not a serialized list, so reading
                // it gives SerializationException.
                Assert.Throws<SerializationException>(() => manager.Sections[0].DeserializeDataAsBinary<List<ExportElement>>());

                // Значения типов, которых нет среди известных, не читаются ни из двоичного раздела, ни из XML.
                var binary = new Section("ExportElements");
                binary.SerializeDataAsBinary(new List<ExportElement> { new ExportElement("Список", false, new[] { new ExportProperty { Value = new ArrayList { 1 } } }) });
                // ArrayList is not among the known types, so even a freshly written binary section
                // fails to read.
                Assert.Throws<SerializationException>(() => binary.DeserializeDataAsBinary<List<ExportElement>>());
                manager = new SerializationManager(typeof(List<Parameter>));
                manager.Sections.Add(new Section("Parameters", new List<Parameter> { new Parameter("Список", 1) { Value = new ArrayList { 1 } } }));
                manager.SaveToFile(unknown);
                // In XML the same value saves without error but fails on load.
                Assert.Throws<InvalidOperationException>(() => new SerializationManager(typeof(List<Parameter>)).LoadFromFile(unknown));
            }
            finally
            {
                File.Delete(corrupt);
                File.Delete(badBinary);
                File.Delete(unknown);
            }
        }

        [Fact]
        public void TypesAcceptFittingValuesAndRefuseOthers()
        {
            var integer = new IntegerType();
            // Bounds are inclusive and null means no bound. A long is accepted for an integer
            // type, a float is not.
            Assert.Null(integer.GetError(10, 0, 10));
            Assert.Null(integer.GetError(5L, null, null));
            Assert.NotNull(integer.GetError(11, 0, 10));
            Assert.NotNull(integer.GetError(-1, 0, 10));
            Assert.NotNull(integer.GetError(1.5f, null, null));

            var real = new FloatType();
            Assert.Null(real.GetError(1.5f, 0f, 2f));
            Assert.NotNull(real.GetError(2.5f, 0f, 2f));
            Assert.NotNull(real.GetError("1.5", null, null));

            var time = new TimeType();
            Assert.Null(time.GetError(TimeSpan.FromMinutes(1), TimeSpan.Zero, TimeSpan.FromHours(1)));
            Assert.NotNull(time.GetError(TimeSpan.FromHours(2), TimeSpan.Zero, TimeSpan.FromHours(1)));
            Assert.NotNull(time.GetError(60, null, null));

            var clock = new ClockType();
            Assert.Null(clock.GetError(new ClockValue(23, 59), null, null));
            // 24:00 is out of range, and a minimum bound also applies to clock values.
            Assert.NotNull(clock.GetError(new ClockValue(24, 0), null, null));
            Assert.NotNull(clock.GetError(new ClockValue(6, 0), new ClockValue(7, 0), null));
            Assert.NotNull(clock.GetError(TimeSpan.Zero, null, null));

            var enumeration = new EnumType();
            Assert.Null(enumeration.GetError(Architecture.Bit8, null, null));
            // A value not defined in the enum is refused.
            Assert.NotNull(enumeration.GetError((Architecture)3, null, null));

            var user = new UserType { Name = "Режим", UserValuePairs = new[] { new ItemDictionary<string, string> { Key = "auto", Value = "Авто" } } };
            Assert.Null(user.GetError("auto", null, null));
            Assert.NotNull(user.GetError("manual", null, null));
            // With one pair defined, its key and the integer 0 are accepted; 1 is refused.
            Assert.Null(user.GetError(0, null, null));
            Assert.NotNull(user.GetError(1, null, null));
        }

        [Fact]
        public void MapVersionInBinHoldsTheLoaderCodes()
        {
            // mapVersion.xml must be present in the test output folder.
            var map = VersionSchema.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "mapVersion.xml"));
            // Ids are stored as hex strings.
            var ids = map.Select(item => ushort.Parse(item.Id, System.Globalization.NumberStyles.HexNumber)).ToList();
            Assert.Contains((ushort)0xDE88, ids);
            Assert.Contains((ushort)0xDC88, ids);
            // Every version has exactly two dot-separated parts, e.g. "1.2".
            Assert.All(map, item => Assert.Equal(2, item.Version.Split('.').Length));
        }
    }
}
