// Заглушка компилятора Inno Setup (ISCC.exe): настоящий компилятор — программа только для Windows, здесь его простая замена.
// Использование: ISCC.exe "<файл.iss>" (путь относительно текущей папки). Читает сценарий (кодировка 1251);
// для каждого Source: секции [Files], которого нет, пишет сообщение в stderr и завершается с кодом 2;
// иначе пишет в <OutputDir или Output рядом со сценарием>\<OutputBaseFilename>.exe текстовый файл со списком упакованных файлов, код 0.
// Без аргумента — код 1.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace ISCC
{
    /// <summary>
    /// Reads the script once and treats the last bracketed header as the current section, so
    /// OutputDir, OutputBaseFilename and Source lines count only under a header spelled exactly
    /// [Setup] or [Files].
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.Error.WriteLine("Использование: ISCC.exe \"<файл.iss>\"");
                return 1;
            }

            string script = Path.GetFullPath(args[0]);
            if (!File.Exists(script))
            {
                Console.Error.WriteLine("Не найден файл сценария: " + script);
                return 2;
            }

            string scriptDir = Path.GetDirectoryName(script);
            string outputDir = "Output";
            string outputBase = "setup";
            var packed = new List<string>();
            var missing = new List<string>();
            string section = string.Empty;

            foreach (string raw in File.ReadAllLines(script, Encoding.GetEncoding(1251)))
            {
                string line = raw.Trim();
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    section = line;
                }
                else if (section == "[Setup]" && line.StartsWith("OutputDir=", StringComparison.OrdinalIgnoreCase))
                {
                    outputDir = line.Substring("OutputDir=".Length).Trim();
                }
                else if (section == "[Setup]" && line.StartsWith("OutputBaseFilename=", StringComparison.OrdinalIgnoreCase))
                {
                    outputBase = line.Substring("OutputBaseFilename=".Length).Trim();
                }
                else if (section == "[Files]" && line.StartsWith("Source:", StringComparison.OrdinalIgnoreCase))
                {
                    string source = line.Split(';')[0].Substring("Source:".Length).Trim().Trim('"');
                    string path = Path.Combine(scriptDir, source);
                    // A Source with wildcards is checked here as one literal path, so it ends up
                    // in missing, whereas Inno Setup expands such a pattern to the matching files.
                    if (File.Exists(path))
                    {
                        packed.Add(path);
                    }
                    else
                    {
                        missing.Add(source);
                    }
                }
            }

            foreach (string source in missing)
            {
                Console.Error.WriteLine("Ошибка в " + script + ": исходный файл не найден: " + source);
            }

            if (missing.Count > 0)
            {
                return 2;
            }

            string output = Path.Combine(scriptDir, outputDir, outputBase + ".exe");
            Directory.CreateDirectory(Path.GetDirectoryName(output));
            File.WriteAllLines(output, new[] { "Заглушка установщика (ISCC stub) из сценария " + script + ". Упакованы файлы:" }.Concat(packed));
            return 0;
        }
    }
}
