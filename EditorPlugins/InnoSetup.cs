using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;

namespace EditorPlugins
{
    /// <summary>
    /// Runs the ISCC compiler from the Compiler folder under the application base directory. The
    /// nested writers emit .iss sections into one shared StreamWriter, and each section lands
    /// wherever its constructor is called.
    /// </summary>
    class InnoSetup
    {
        Action<string, int> getResult;

        /// <summary>
        /// getResult is optional. Without it, Compile only returns the exit code.
        /// </summary>
        public InnoSetup(Action<string, int> getResult = null)
        {
            this.getResult = getResult;
        }

        /// <summary>
        /// Blocks until ISCC exits and returns its exit code. 0 means success, 1 means a bad
        /// command line, and any other code comes with the collected stderr lines.
        /// </summary>
        public int Compile(string strFileISS)
        {
            using (var pr = new Process())
            {

                pr.StartInfo.FileName = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"Compiler\ISCC.exe");
                pr.StartInfo.Arguments = "\"" + strFileISS + "\"";

                // A bare file name with no folder gives an empty directory here, so the current
                // directory is used.
                pr.StartInfo.WorkingDirectory = Path.GetDirectoryName(strFileISS);
                pr.StartInfo.CreateNoWindow = true;
                // Must be false for stderr redirection and CreateNoWindow to take effect.
                pr.StartInfo.UseShellExecute = false;
                pr.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                pr.StartInfo.RedirectStandardError = true;
                // Reads stderr in the system ANSI code page of the installed UI culture, so
                // localized compiler messages decode correctly.
                pr.StartInfo.StandardErrorEncoding = Encoding.GetEncoding(System.Globalization.CultureInfo.InstalledUICulture.TextInfo.ANSICodePage);
                pr.EnableRaisingEvents = true;

                var errors = new List<string>();
                // Runs on a pool thread. At end of stream Data is null; that entry is added too,
                // and Join renders it as an empty line.
                var errorRead = new DataReceivedEventHandler((s, e) =>
                {
                    Trace.WriteLine(e.Data);
                    errors.Add(e.Data);
                });

                pr.ErrorDataReceived += errorRead;
                pr.Start();
                pr.BeginErrorReadLine();

                // The parameterless WaitForExit also waits for the asynchronous stderr reads to
                // finish, so the errors list is complete after this line.
                pr.WaitForExit();
                pr.ErrorDataReceived -= errorRead;

                if (null != getResult)
                {
                    switch (pr.ExitCode)
                    {
                        case 0:
                            getResult("Компиляция прошла успешно.", 0);
                            break;
                        case 1:
                            getResult("Параметры командной строки были указаны неверно.", 1);
                            break;
                        default:
                            getResult("Произошли следующие ошибки при компиляции:" + Environment.NewLine + Environment.NewLine
                                + string.Join(Environment.NewLine, errors.ToArray()), pr.ExitCode);
                            break;
                    }
                }

                return pr.ExitCode;
            }
        }

        /// <summary>
        /// Представляет методы работы с секцией Setup inno setup.
        /// </summary>
        internal class Setup
        {
            StreamWriter wr;

            public Setup(StreamWriter wr, string strOutputBaseFilename)
            {
                this.wr = wr;

                var strBuilder = new StringBuilder();

                strBuilder.AppendLine("[Setup]");
                strBuilder.AppendLine("AppPublisher=ТехноПример");
                // The year is taken when the script is generated.
                strBuilder.AppendLine("AppCopyright=ТехноПример © " + DateTime.Now.Year);
                strBuilder.AppendLine("AppPublisherURL=http://www.jalmenex.example");
                strBuilder.AppendLine("VersionInfoCompany=ТехноПример");
                strBuilder.AppendLine("Compression=lzma\r\n"
                    + "SolidCompression=yes");
                if (!string.IsNullOrEmpty(wizardImageFile))
                {
                    strBuilder.AppendLine("WizardImageFile=" + wizardImageFile);
                }
                if (!string.IsNullOrEmpty(wizardSmallImageFile))
                {
                    strBuilder.AppendLine("WizardSmallImageFile=" + wizardSmallImageFile);
                }

                // A rooted path splits into OutputDir and a base name, e.g. "C:\Out\Setup1.exe"
                // gives OutputDir=C:\Out and OutputBaseFilename=Setup1. A relative "Setup1.exe"
                // writes only OutputBaseFilename=Setup1.
                if(Path.IsPathRooted(strOutputBaseFilename))
                {
                    strBuilder.AppendLine(string.Format(@"OutputDir={0}", Path.GetDirectoryName(strOutputBaseFilename)));
                }
                strBuilder.AppendLine(@"OutputBaseFilename=" + Path.GetFileNameWithoutExtension(strOutputBaseFilename));

                Trace.WriteLine(strBuilder.ToString());

                wr.Write(strBuilder.ToString());
            }

            string wizardImageFile;

            public string WizardImageFile
            {
                get { return wizardImageFile; }
                // Writes at the writer's current position, so set it while [Setup] is the last
                // section written. Null or empty is stored without writing, and each further set
                // adds another line.
                set
                {
                    wizardImageFile = value;
                    if (!string.IsNullOrEmpty(value))
                        wr.WriteLine("WizardImageFile=" + value);
                }
            }

            string wizardSmallImageFile;

            public string WizardSmallImageFile
            {
                get { return wizardSmallImageFile; }
                set
                {
                    wizardSmallImageFile = value;
                    if (!string.IsNullOrEmpty(value))
                        wr.WriteLine("WizardSmallImageFile=" + value);
                }
            }

            /// <summary>
            /// Вставка имени и версии приложения.
            /// </summary>
            public void InsertAppName(string strAppName, string strAppVerName)
            {
                // A bare \n separates AppName and AppVerName, and WriteLine ends the pair with the
                // writer's NewLine.
                wr.WriteLine(string.Format("AppName={0}\nAppVerName={1}", strAppName, strAppVerName));
            }

            /// <summary>
            /// Вставка DefaultDirName для папки установки в Program Files.
            /// </summary>
            public void InsertDefaultDirName(string strDefaultDirName)
            {
                // "{pf}" is passed as an argument so its braces are not read as a format
                // placeholder. For example, "Editor" gives DefaultDirName={pf}\Jalmenex\Editor.
                wr.WriteLine(string.Format("DefaultDirName={1}\\Jalmenex\\{0}", strDefaultDirName, "{pf}"));
            }

            /// <summary>
            /// Вставка DefaultGroupName для функции Name меню Пуск.
            /// </summary>
            public void InsertDefaultGroupName(string strDefaultGroupName)
            {
                // For example, "Editor" gives DefaultGroupName=Jalmenex\Editor.
                wr.WriteLine(string.Format("DefaultGroupName=Jalmenex\\{0}", strDefaultGroupName));
            }
        }

        /// <summary>
        /// Представляет методы работы с секцией Files inno setup.
        /// </summary>
        internal class Files
        {
            StreamWriter wr;

            public Files(StreamWriter wr)
            {
                this.wr = wr;
                wr.WriteLine("[Files]");
            }

            /// <summary>
            /// Добавляет файл для установки.
            /// </summary>
            /// <param name="strFileName">Имя файла.</param>
            /// <param name="strDirDest">Папка установки.</param>
            public void InsertFile(string strFileName, string strDirDest, string strFlags = @"uninsremovereadonly ignoreversion")
            {
                // Throws before writing, so a missing file leaves no partial line. The path is
                // XML-escaped because the message carries <Bold> markup.
                if (!File.Exists(strFileName))
                {
                    throw new InvalidOperationException("Не найден файл <Bold>" + System.Security.SecurityElement.Escape(strFileName) + "</Bold>.");
                }

                // Only an empty string drops a part. For example, ("a.dll", "{app}",
                // "ignoreversion") gives "Source: a.dll; DestDir: {app}; Flags: ignoreversion".
                wr.WriteLine(string.Format(@"Source: {0}{1}{2}",
                    strFileName,
                    strDirDest == string.Empty ? "" : @"; DestDir: " + strDirDest,
                    strFlags != string.Empty ? "; Flags: " + strFlags : ""));
            }

            /// <summary>
            /// Добавляет файл для установки в корневую папку установки.
            /// </summary>
            /// <param name="strFileName">Имя файла.</param>
            public void InsertFile(string strFileName)
            {
                InsertFile(strFileName, "{app}", @"uninsremovereadonly ignoreversion");
            }
        }

        /// <summary>
        /// Представляет методы работы с секцией Tasks inno setup.
        /// </summary>
        internal class Tasks
        {
            StreamWriter wr;

            public Tasks(StreamWriter wr)
            {
                this.wr = wr;
                wr.WriteLine("[Tasks]");
            }

            /// <summary>
            /// Вставляет задачу для существующего ярлыка.
            /// </summary>
            /// <param name="strNameTasks">Имя задачи.</param>
            /// <param name="strDescription">Описание задачи.</param>
            /// <param name="bCheck">true - проставить флажок для этой задачи; false - нет.</param>
            public void InsertTasks(string strNameTasks, string strDescription, bool bCheck)
            {
                // With bCheck set, the line ends with "; " and no flags, so the task starts
                // checked.
                wr.WriteLine(string.Format("Name: {0}; " +
                    "Description: {1}; GroupDescription: Добавление иконок:; {2}",
                    strNameTasks, strDescription,
                    bCheck ? "" : "Flags: unchecked"));
            }
        }

        /// <summary>
        /// Представляет методы работы с секцией Icons inno setup.
        /// </summary>
        internal class Icons
        {
            StreamWriter wr;

            public Icons(StreamWriter wr)
            {
                this.wr = wr;
                wr.WriteLine("[Icons]");
            }

            /// <summary>
            /// Вставка группы в меню Пуск.
            /// </summary>
            /// <param name="strDescription">Имя группы.</param>
            /// <param name="strFileName">Путь к файлу запуска для данной группы.</param>
            public void InsertGroup(string strDescription, string strFileName)
            {
                // Writes two entries: the program shortcut, with its file relative to {app}, and
                // an uninstall shortcut whose caption comes from Inno's UninstallProgram message
                // with the description as argument.
                wr.WriteLine(@"Name: {group}\" + strDescription + "; Filename: {app}\\" + strFileName);
                wr.WriteLine(@"Name: {group}\{cm:UninstallProgram," + strDescription + @"}; Filename: {uninstallexe}");
            }

            /// <summary>
            /// Вставка иконки на рабочий стол.
            /// </summary>
            /// <param name="strNameTasks">Имя для функции Tasks, которая должна быть отмечена галочкой, чтобы программа добавила иконку запуска на рабочий стол.</param>
            /// <param name="strDescription">Имя иконки программы на рабочем столе.</param>
            /// <param name="strFileName">Имя файла, запускаемого при двойном щелчке мыши на иконке.</param>
            public void InsertDesktop(string strNameTasks, string strDescription, string strFileName)
            {
                // The constants go in as arguments to keep their braces out of the format string.
                // For example, ("desk", "Editor", "a.exe") gives "Name: {userdesktop}\Editor;
                // Filename: {app}\a.exe; Tasks: desk".
                wr.WriteLine(string.Format("Name: {3}\\{0}; Filename: {4}\\{1}; Tasks: {2}",
                    strDescription, strFileName, strNameTasks,
                    "{userdesktop}", "{app}"));
            }
        }

        /// <summary>
        /// Представляет методы работы с секцией Languages inno setup.
        /// </summary>
        internal class Language
        {
            StreamWriter wr;

            public Language(StreamWriter wr)
            {
                this.wr = wr;
                // The compiler: prefix makes these message files resolve against the Inno
                // compiler's own folder.
                wr.WriteLine(@"[Languages]" + "\r\n"
                    + "Name: ru; MessagesFile: compiler:Languages\\Russian.isl");
                wr.WriteLine(@"Name: en; MessagesFile: compiler:Default.isl");
                wr.WriteLine(@"Name: de; MessagesFile: compiler:Languages\German.isl");
            }
        }

        /// <summary>
        /// Представляет методы работы с секцией Registry inno setup.
        /// </summary>
        internal class Registry
        {
            StreamWriter wr;

            public Registry(StreamWriter wr)
            {
                this.wr = wr;
                wr.WriteLine("[Registry]");
            }

            /// <summary>
            /// Вставка ключа реестра Windows.
            /// </summary>
            /// <param name="strKey">Базовый раздел ключа (HKLM, HKCU и т.д.).</param>
            /// <param name="strSubkey">Путь к ключу.</param>
            /// <param name="strValueType">Тип значения (String, DWORD и т.д.).</param>
            /// <param name="strValueData">Значение.</param>
            /// <param name="strValueName">Имя ключа.</param>
            /// <param name="strFlags">Флаги.</param>
            public void InsertKey(string strKey, string strSubkey, string strValueType,
                string strValueData, string strValueName, string strFlags)
            {
                // An empty name or empty flags leave out their part, e.g. "Root: HKCU; SubKey: S;
                // ValueType: string; ValueData: v; ".
                if (strValueName != string.Empty)
                {
                    strValueName = string.Format(@"ValueName: {0}; ", strValueName);
                }

                if (strFlags != string.Empty)
                {
                    strFlags = string.Format(@"Flags: {0}; ", strFlags);
                }

                wr.WriteLine(string.Format(@"Root: {0}; SubKey: {1}; ValueType: {2}; {3}ValueData: {4}; {5}",
                    strKey, strSubkey, strValueType, strValueName, strValueData, strFlags));
            }
        }

        /// <summary>
        /// Представляет методы работы с секцией Run inno setup.
        /// </summary>
        internal class Run
        {
            StreamWriter wr;

            public Run(StreamWriter wr)
            {
                this.wr = wr;
                wr.WriteLine("[Run]");
            }

            /// <summary>
            /// Вставка запуска с возможностью проверки галочкой, в противном случае если не будет установлена галочка - запуск не произойдет.
            /// </summary>
            /// <param name="strFileName">Имя файла.</param>
            public void InsertRun(string strFileName)
            {
                // An empty name writes nothing.
                if (strFileName != string.Empty)
                {
                    // postinstall shows this as a checkbox on the finish page, skipifsilent skips
                    // it on silent installs, and nowait does not wait for the program to exit.
                    wr.WriteLine(string.Format(@"Filename: {0}; Description: Запустить программу прямо сейчас; Flags: nowait postinstall skipifsilent",
                        @"{app}" + "\\" + strFileName));
                }
            }
        }

        /// <summary>
        /// Представляет методы работы с секцией Code inno setup.
        /// </summary>
        internal class Code
        {
            StreamWriter wr;

            public Code(StreamWriter wr)
            {
                this.wr = wr;
                wr.WriteLine("[Code]");
            }

            /// <summary>
            /// Вставка Pascal-кода в секцию Code Inno Setup.
            /// </summary>
            /// <param name="code">Код.</param>
            public void InsertCode(string code)
            {
                // The code is written verbatim and must already be valid Pascal script.
                wr.WriteLine(code);
            }
        }
    }
}
