using System.Windows;
using NetworkTestTool.ViewModel;

namespace NetworkTestTool
{
    /// <summary>
    /// Interaction logic for testViewer.xaml
    /// </summary>
    public partial class testViewer : Window
    {
        /// <summary>
        /// Makes its own view model, which loads TestHistory.xml.
        /// </summary>
        public testViewer()
        {
            InitializeComponent();
            DataContext = new TestViewerVM();
        }
    }
}
