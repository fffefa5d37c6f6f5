/*
 * Code-behind for the main window: it starts a native resize from named border rectangles, closes
 * the window, maps the port-settings expander state to view-model commands, and commits edited
 * parameter text. Resizing is handed to WindowHelper with the window's HWND. Parameter edits are
 * committed when the apply handler fires or Enter is pressed. The IWindow and IView members
 * forward to the WPF Window members, so code holding only those interfaces can show, close and
 * observe the window.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Shapes;
using Jalmenex.GeneralData;

namespace ConfiguratorPR.Views

{
    public partial class MainWindow : IWindow, IView
    {
        public MainWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The pressed rectangle's Name picks the ResizeDirection, and its Cursor is forced for the
        /// whole ResizeWindow call. The sender must be a Rectangle. A name matching no case does no
        /// resize but still resets the cursor.
        /// </summary>
        private void OnResizeWindow(object sender, MouseButtonEventArgs e)
        {
            var borderElement = sender as Rectangle;
            // The HWND comes from the window's presentation source because WindowHelper works on
            // native handles rather than WPF size properties.
            var source = PresentationSource.FromVisual(this) as HwndSource;
            Mouse.OverrideCursor = borderElement.Cursor;

            switch (borderElement.Name)
            {
                case "top":
                    WindowHelper.ResizeWindow(source.Handle, ResizeDirection.Top);
                    break;
                case "bottom":
                    WindowHelper.ResizeWindow(source.Handle, ResizeDirection.Bottom);
                    break;
                case "left":
                    WindowHelper.ResizeWindow(source.Handle, ResizeDirection.Left);
                    break;
                case "right":
                    WindowHelper.ResizeWindow(source.Handle, ResizeDirection.Right);
                    break;
                case "topLeft":
                    WindowHelper.ResizeWindow(source.Handle, ResizeDirection.TopLeft);
                    break;
                case "topRight":
                    WindowHelper.ResizeWindow(source.Handle, ResizeDirection.TopRight);
                    break;

                case "bottomLeft":
                    WindowHelper.ResizeWindow(source.Handle, ResizeDirection.BottomLeft);
                    break;
                case "bottomRight":
                    WindowHelper.ResizeWindow(source.Handle, ResizeDirection.BottomRight);
                    break;
                
            }
            // Clearing the override returns cursor control to the elements once ResizeWindow
            // returns.
            Mouse.OverrideCursor = null;
        }

        private void OnClose(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void OnPortSettingsToggled(object sender, RoutedEventArgs e)
        {
            // DataContext must be a MainWindowViewModel. An expanded Expander runs the opened
            // command, a collapsed one runs the closed command, each with a null parameter.
            var viewModel = (ViewModels.MainWindowViewModel)DataContext;
            var command = ((Expander)sender).IsExpanded ? viewModel.CommandOpenedPortSettings : viewModel.CommandClosedPortSettings;
            command.Execute(null);
        }

        private void OnAplyValue(object sender, RoutedEventArgs e)
        {
            var textBox = (TextBox)sender;
            var parameter = (ParameterViewModel)textBox.DataContext;
            // The text is parsed with the specific culture of the TextBox's Language. The result
            // is stored in PreviousValue before AplyValue is called.
            parameter.PreviousValue = parameter.ParseValue(textBox.Text, textBox.Language.GetSpecificCulture());
            parameter.AplyValue();
        }

        private void OnValueKeyDown(object sender, KeyEventArgs e)
        {
            // Enter reuses the apply path. Other keys are left alone, and e.Handled is never set.
            if (e.Key == Key.Enter)
            {
                OnAplyValue(sender, e);
            }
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
