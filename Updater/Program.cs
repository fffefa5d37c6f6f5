using System;
using System.Windows.Forms;

namespace Updater
{
    /// <summary>
    /// Программа обновления: Updater.exe &lt;pid&gt; "&lt;url&gt;".
    /// </summary>
    internal static class Program
    {
        /// <summary>
        /// Точка входа.
        /// </summary>
        /// <param name="args">Идентификатор процесса, завершения которого надо дождаться, и адрес папки обновлений на сервере.</param>
        [STAThread]
        private static void Main(string[] args)
        {
            // STAThread is required for Windows Forms. The arguments go to the form unchecked, and
            // the form validates them.
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new UpdaterForm(args));
        }
    }
}
