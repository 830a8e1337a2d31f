using System.Windows;
using NetworkTestTool.ViewModel;

namespace NetworkTestTool
{
    /// <summary>
    /// Interaction logic for MainResults.xaml
    /// </summary>
    public partial class MainResults : Window
    {
        /// <summary>
        /// Makes its own view model, which builds the test groups and starts the first run.
        /// </summary>
        public MainResults()
        {
            InitializeComponent();
            DataContext = new MainResultsVM();
        }
    }
}
