/*
 * Code-behind for the parameter search window: the constructor loads its XAML-defined content, and
 * one routed-event handler closes the window.
 */
using System;
using System.Windows;
using Jalmenex.GeneralData;

namespace EditorPlugins.Views
{
    /// <summary>
    /// Окно поиска параметров.
    /// </summary>
    public partial class FindDialogBox : IWindow, IView
    {
        /// <summary>
        /// Инициализирует окно.
        /// </summary>
        public FindDialogBox()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Closes the window whatever the event source, without reading the sender or the event
        /// data.
        /// </summary>
        private void OnClose(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
