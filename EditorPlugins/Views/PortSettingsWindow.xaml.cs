using System;
using System.Windows;
using Jalmenex.GeneralData;

namespace EditorPlugins.Views
{
    /// <summary>
    /// Окно настроек порта.
    /// </summary>
    public partial class PortSettingsWindow : IWindow, IView
    {
        /// <summary>
        /// Инициализирует окно.
        /// </summary>
        public PortSettingsWindow()
        {
            InitializeComponent();
        }
    }
}
