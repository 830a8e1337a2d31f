/*
 * Main window that creates a MainWindowVM and sets it as the data context its XAML bindings read
 * from.
 */
using System.Windows;
using NetworkTestTool.ViewModel;

namespace NetworkTestTool
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
            DataContext = new MainWindowVM();
        }
    }
}
