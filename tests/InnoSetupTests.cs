using System;
using System.IO;
using System.Linq;
using System.Text;
using EditorPlugins;
using Xunit;

namespace Jalmenex.Tests
{
    /// <summary>
    /// Тесты сценария установщика, который пишут классы InnoSetup в CreateSetup редактора (002).
    /// </summary>
    public class InnoSetupTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own temporary folder.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "InnoSetupTests" + Guid.NewGuid().ToString("N"));
        private readonly MemoryStream stream = new MemoryStream();
        private readonly StreamWriter writer;

        public InnoSetupTests()
        {
            Directory.CreateDirectory(this.folder);
            // This encoding writes a byte order mark first, which Lines strips.
            this.writer = new StreamWriter(this.stream, Encoding.UTF8);
        }

        public void Dispose()
        {
            // The recursive delete also removes the files made by CreateFile.
            Directory.Delete(this.folder, true);
        }

        private string CreateFile(string name)
        {
            var path = Path.Combine(this.folder, name);
            // The content is only there so the file exists, since InsertFile refuses missing
            // files.
            File.WriteAllText(path, name);
            return path;
        }

        private string[] Lines()
        {
            // Flush first, or text still buffered in the writer is missing from the stream.
            this.writer.Flush();
            // Blank lines are dropped, so separators between sections don't count as lines.
            return Encoding.UTF8.GetString(this.stream.ToArray()).TrimStart('\uFEFF').Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries);
        }

        // Как CreateSetup: секции в порядке записи, файлы со своими флагами, задача ярлыка, ярлыки, запуск, #define и код.
        [Fact]
        public void Script_HasSectionsInOrderAndFileLinesWithFlags()
        {
            var exe = this.CreateFile("ConfiguratorPR.exe");
            var config = this.CreateFile("config.owle");
            // The section header is written by the constructor, so the order of construction is
            // the order of sections in the script. "setup" becomes OutputBaseFilename.
            var setup = new InnoSetup.Setup(this.writer, "setup");
            setup.InsertAppName("Конфигуратор ПР", "Конфигуратор ПР [1.0.0.1]");
            setup.InsertDefaultDirName("Конфигуратор ПР");
            setup.WizardImageFile = "wizard.bmp";
            new InnoSetup.Language(this.writer);
            var files = new InnoSetup.Files(this.writer);
            // Without a destination and flags, the file goes to {app} with "uninsremovereadonly
            // ignoreversion".
            files.InsertFile(exe);
            files.InsertFile(config, "{app}\\Configurations", "uninsremovereadonly ignoreversion");
            var tasks = new InnoSetup.Tasks(this.writer);
            // A checked task still ends with "; " but has no Flags. An unchecked one gets "Flags:
            // unchecked".
            tasks.InsertTasks("desktop", "Создать иконку на Рабочем столе", bCheck: true);
            tasks.InsertTasks("quick", "Быстрый запуск", bCheck: false);
            var icons = new InnoSetup.Icons(this.writer);
            icons.InsertDesktop("desktop", "Конфигуратор ПР", "ConfiguratorPR.exe");
            new InnoSetup.Run(this.writer).InsertRun("ConfiguratorPR.exe");
            // A #define line written between sections is not a header and is not counted among
            // them.
            this.writer.WriteLine("#define AppId \"JALMENEX.Configurator\"");
            new InnoSetup.Code(this.writer).InsertCode("function InitializeSetup(): Boolean;\nbegin\n  Result := True;\nend;");

            var lines = this.Lines();
            Assert.Equal(
                new[] { "[Setup]", "[Languages]", "[Files]", "[Tasks]", "[Icons]", "[Run]", "[Code]" },
                lines.Where(line => line.StartsWith("[")).ToArray());
            Assert.Contains("OutputBaseFilename=setup", lines);
            Assert.Contains("AppVerName=Конфигуратор ПР [1.0.0.1]", lines);
            // The default folder is placed under {pf}\Jalmenex.
            Assert.Contains("DefaultDirName={pf}\\Jalmenex\\Конфигуратор ПР", lines);
            Assert.Contains("WizardImageFile=wizard.bmp", lines);
            Assert.Contains("Source: " + exe + "; DestDir: {app}; Flags: uninsremovereadonly ignoreversion", lines);
            Assert.Contains("Source: " + config + "; DestDir: {app}\\Configurations; Flags: uninsremovereadonly ignoreversion", lines);
            Assert.Contains("Name: desktop; Description: Создать иконку на Рабочем столе; GroupDescription: Добавление иконок:; ", lines);
            Assert.Contains("Name: quick; Description: Быстрый запуск; GroupDescription: Добавление иконок:; Flags: unchecked", lines);
            Assert.Contains("Name: {userdesktop}\\Конфигуратор ПР; Filename: {app}\\ConfiguratorPR.exe; Tasks: desktop", lines);
            Assert.Contains("Filename: {app}\\ConfiguratorPR.exe; Description: Запустить программу прямо сейчас; Flags: nowait postinstall skipifsilent", lines);
            // The code section is written last, so its final line ends the script.
            Assert.Equal("end;", lines.Last());
        }

        [Fact]
        public void InsertFile_MissingFile_IsRefusedWithItsMessageAndNotWritten()
        {
            var missing = Path.Combine(this.folder, "mapVersion.xml");
            var files = new InnoSetup.Files(this.writer);

            var error = Assert.Throws<InvalidOperationException>(() => files.InsertFile(missing));

            Assert.Equal("Не найден файл <Bold>" + missing + "</Bold>.", error.Message);
            // The missing file is refused before anything is written, leaving only the header from
            // the constructor.
            Assert.Equal(new[] { "[Files]" }, this.Lines());
        }
    }
}
