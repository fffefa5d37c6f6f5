/*
 * WPF window whose constructor only loads its XAML layout.
 */
using System.Windows;

namespace EditorPlugins.Views
{
    public partial class ProgramingWindow : Window
    {
        public ProgramingWindow()
        {
            // Skipping this leaves the window without its XAML-declared controls.
            InitializeComponent();
        }
    }
}
