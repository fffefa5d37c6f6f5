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

        private void OnClose(object sender, RoutedEventArgs e)
        {
            Close();
        }

        void IWindow.Show() { Show(); }
        bool? IWindow.ShowDialog() { return ShowDialog(); }
        void IWindow.Close() { Close(); }
        Window IWindow.Owner { get { return Owner; } set { Owner = value; } }
        bool? IWindow.DialogResult { get { return DialogResult; } set { DialogResult = value; } }
        event System.ComponentModel.CancelEventHandler IWindow.Closing
        {
            add { Closing += value; }
            remove { Closing -= value; }
        }
        event EventHandler IWindow.Closed
        {
            add { Closed += value; }
            remove { Closed -= value; }
        }
        object IView.DataContext { get { return DataContext; } set { DataContext = value; } }
        event RoutedEventHandler IView.Unloaded
        {
            add { Unloaded += value; }
            remove { Unloaded -= value; }
        }
        event EventHandler IView.Initialized
        {
            add { Initialized += value; }
            remove { Initialized -= value; }
        }
    }
}
