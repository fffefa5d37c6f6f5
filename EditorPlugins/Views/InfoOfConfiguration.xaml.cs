using System;
using System.Windows;
using Jalmenex.GeneralData;

namespace EditorPlugins.Views
{
    /// <summary>
    /// Окно информации о конфигурации.
    /// </summary>
    public partial class InfoOfConfiguration : IWindow, IView
    {
        /// <summary>
        /// Инициализирует окно.
        /// </summary>
        public InfoOfConfiguration()
        {
            // Loads the XAML layout; this window has no other code-behind.
            InitializeComponent();
        }
    }
}
