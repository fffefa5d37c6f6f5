using System.Windows;

namespace Jalmenex.GeneralData
{
    /// <summary>
    /// Окно «О программе». Члены <see cref="IWindow"/> и <see cref="IView"/> реализуются членами <see cref="Window"/>.
    /// </summary>
    public partial class WPFAboutBox1 : Window, IWindow, IView
    {
        /// <summary>
        /// Создает окно.
        /// </summary>
        public WPFAboutBox1()
        {
            this.InitializeComponent();
        }

        private void OnOk(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
