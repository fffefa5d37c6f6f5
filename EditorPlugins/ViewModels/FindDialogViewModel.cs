using System.Windows;
using Jalmenex.GeneralData;

namespace EditorPlugins.ViewModels
{
    /// <summary>
    /// Модель представления окна поиска параметров: ее текст задает поиск в списке параметров главного окна.
    /// </summary>
    internal sealed class FindDialogViewModel : BaseViewModel
    {
        /// <summary>
        /// Created on first access to Current and kept for the life of the process, so the last
        /// search text is still there when the dialog is reopened.
        /// </summary>
        private static FindDialogViewModel current;
        private string text;

        private FindDialogViewModel()
        {
        }

        /// <summary>
        /// Возвращает единственный экземпляр модели.
        /// </summary>
        public static FindDialogViewModel Current
        {
            get { return current ?? (current = new FindDialogViewModel()); }
        }

        /// <summary>
        /// Возвращает или устанавливает искомый текст; передает его в поиск главного окна.
        /// </summary>
        public string Text
        {
            get
            {
                return this.text;
            }

            set
            {
                // The cast below throws unless the main window's DataContext is a
                // MainWindowViewModel. Every assignment re-runs the parameter list filter there.
                this.text = value;
                this.OnPropertyChanged(() => this.Text);
                ((MainWindowViewModel)Application.Current.MainWindow.DataContext).TextFindParameter = value;
            }
        }
    }
}
