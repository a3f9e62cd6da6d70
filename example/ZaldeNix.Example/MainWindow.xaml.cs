/*
 * Code-behind of the example window; the constructor only builds its XAML-defined content.
 */
using System.Windows;

namespace ZaldeNix.Example
{
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
        }
    }
}
