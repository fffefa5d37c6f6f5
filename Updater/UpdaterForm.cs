using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Jalmenex.Updater;

namespace Updater
{
    /// <summary>
    /// Окно обновления: ждёт завершения процесса, загружает обновления для своей папки и показывает ход и итог.
    /// </summary>
    public class UpdaterForm : Form, IHost
    {
        private readonly string[] args;
        private readonly Label label;
        private LoaderOfUpdates loader;

        /// <summary>
        /// Создаёт окно.
        /// </summary>
        /// <param name="args">Аргументы командной строки: &lt;pid&gt; "&lt;url&gt;".</param>
        public UpdaterForm(string[] args)
        {
            this.args = args;
            this.Text = "Обновление JALMENEX";
            this.ClientSize = new Size(480, 200);
            this.StartPosition = FormStartPosition.CenterScreen;
            this.label = new Label { Dock = DockStyle.Fill, Padding = new Padding(10) };
            this.Controls.Add(this.label);
        }

        /// <summary>
        /// Показывает текст в окне.
        /// </summary>
        /// <param name="text">Текст.</param>
        public void SetText(string text)
        {
            this.label.Text = text;
        }

        /// <summary>
        /// Ждёт завершения процесса и запускает обновление.
        /// </summary>
        protected override async void OnShown(EventArgs e)
        {
            base.OnShown(e);
            int pid;
            // Requires exactly two arguments, the first an integer process id. Otherwise the
            // window only shows the usage text.
            if (this.args.Length != 2 || !int.TryParse(this.args[0], out pid))
            {
                SetText("Неверные аргументы. Запуск: Updater.exe <pid> \"<url>\"");
                return;
            }
            SetText("Ожидание завершения процесса " + pid + "...");
            // The wait runs off the window thread, and await resumes on it. So StartUpdate, and
            // the loader's static context capture, happen on the window thread.
            await Task.Run(() => WaitForExit(pid));
            StartUpdate(this.args[1]);
        }

        private static void WaitForExit(int pid)
        {
            try
            {
                // Опрос, а не WaitForExit: под Mono WaitForExit не ждёт процесс, который не является дочерним.
                using (Process process = Process.GetProcessById(pid))
                    while (!process.HasExited)
                        Thread.Sleep(250);
            }
            catch (ArgumentException)
            {
                // Процесса уже нет.
            }
        }

        private void StartUpdate(string url)
        {
            SetText("Подключение к " + url + "...");
            // LoaderOfUpdates запоминает SynchronizationContext.Current в статическом поле при инициализации типа:
            // тип инициализируется здесь, в потоке окна, а не позже в потоке загрузки.
            RuntimeHelpers.RunClassConstructor(typeof(LoaderOfUpdates).TypeHandle);
            // Downloads are staged in the per-user application data folder.
            this.loader = new LoaderOfUpdates(url, Application.UserAppDataPath);
            // Raised from a pool thread, so it is marshalled to the window thread with
            // BeginInvoke.
            this.loader.AllTasksCompleted += (s, e) => BeginInvoke((Action)(() => Completed(e.List)));
            this.loader.LoadConfigFileAsync(Constants.ConfigFileName, (ex) =>
            {
                if (ex == null)
                    this.loader.Run(AppDomain.CurrentDomain.BaseDirectory, this);
                else
                    SetText(ex.Message + (ex.InnerException == null ? string.Empty : Environment.NewLine + ex.InnerException.Message));
            });
        }

        private void Completed(IList<Parameter> list)
        {
            // An empty list means nothing was out of date. A null Error means that entry was
            // updated.
            var sb = new StringBuilder(list.Count == 0 ? "Все файлы в актуальном состоянии." : "Обновление завершено.");
            foreach (Parameter p in list)
                sb.AppendLine().Append(p.Error ?? "Обновлён файл " + p.Name);
            SetText(sb.ToString());

            foreach (Parameter p in list)
            {
                // Only entries that updated without error and are flagged PostExecutable are
                // started, from the application folder, after the summary is shown.
                if (p.Error == null && (p.Flags & Flags.PostExecutable) != 0)
                    Process.Start(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, p.Name), p.CommandArguments ?? string.Empty);
            }
        }
    }
}
