/*
 * Backs the start window. Its commands open the results dialog, a help page in the default
 * browser, and the history viewer. IsClickable tells the view whether there is a history file to
 * show. Availability is found by trying to load TestHistory.xml from the working directory. Any
 * failure, whether a missing file or bad XML, counts as unavailable.
 */
using System.Windows.Input;

namespace NetworkTestTool.ViewModel
{
    class MainWindowVM : ViewModelBase
    {
        private bool _isClickable;

        public bool IsClickable
        {
            get
            {
                return _isClickable;
            }
            set
            {
                if (_isClickable != value)
                {
                    _isClickable = value;
                    OnPropertyChanged("IsClickable");
                }
            }
        }
        public MainWindowVM()
        {
            // Checked before the commands are created, so IsClickable is correct from the start.
            testHistoryAvailable();
            // get memory referenses for commands
            BeginTestCommand = new RelayCommand(BeginTest);
            ConfigCommand = new RelayCommand(OpenConfig);
            TestHistoryCommand = new RelayCommand(TestHistory);
        }

        public ICommand BeginTestCommand { get; set; }
        public ICommand ConfigCommand { get; set; }
        public ICommand TestHistoryCommand { get; set; }

        public void BeginTest(object param)
        {
           
           // Checked again after the modal results dialog closes, since a report saved there can
           // create the history file.
           testHistoryAvailable();
            MainResults mainResults = new MainResults();
            mainResults.ShowDialog();
            testHistoryAvailable();
        }

        public void OpenConfig(object param)
        {
            // Opens a help page through the shell, so it appears in the default browser.
            System.Diagnostics.Process.Start("https://help.videophone.example/Get_Help/Configuring_Corporate_Firewalls_for_Videophones");
        }
        /// <summary>
        /// Shows a message instead of the viewer when the file cannot be loaded.
        /// </summary>
        public void TestHistory(object param)
        {
            System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
            try
            {
                doc.Load("TestHistory.xml");
            }
            catch {
                System.Windows.MessageBox.Show("Sorry, no history has been generated yet");
                return;
            }
            testViewer historyViewer = new testViewer();
            historyViewer.ShowDialog();
        }
        /// <summary>
        /// Loads the whole file just to test it; the parsed document is thrown away.
        /// </summary>
        private void testHistoryAvailable() {
            System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
            try
            {
                doc.Load("TestHistory.xml");
                IsClickable = true;
            }
            catch
            {
                IsClickable = false;
            }
        }


    }
}
