/*
 * Holds the state and helpers that every connectivity test group shares: a results collection, a
 * status text and brush, a failure flag, and an error list for reports. A derived Test resets
 * these properties, then calls ClearTestResult. It records each failing address through
 * AddTestResult and addErrorMessage, then calls UpdateStatus and UpdateStatusColor and sets
 * TestComplete. The collection helpers post their work to the UI dispatcher with BeginInvoke,
 * which runs queued items in order. So the status is computed only after the clear and every add
 * queued before it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace NetworkTestTool.ViewModel
{
    /// <summary>
    /// Base Test view model, all tests will need to run from here.
    /// </summary>
    public abstract class BaseTestVM : ViewModelBase
    {
        /// <summary>
        /// The derived tests add only failures, so an empty collection means every address passed.
        /// The helpers below change it only on the UI thread.
        /// </summary>
        private ObservableCollection<NetworkResultsVM> TestResults { get; set; } = new ObservableCollection<NetworkResultsVM>();

        #region Fields
        /// <summary>
        /// Works as a failure flag: the derived tests set it false when a run starts and true on
        /// any failure. MainResultsVM reads it to decide pass or fail.
        /// </summary>
        private bool _isVisible;
        /// <summary>
        /// Takes the values Pending, Failed, Passed or Error across a run.
        /// </summary>
        private string _status = "Pending";
        /// <summary>
        /// Gray marks a group that has not finished; UpdateStatusColor replaces it when a run ends.
        /// </summary>
        private Brush _statusColor = Brushes.Gray;
        /// <summary>
        /// Cleared with the results at the start of each run, so a report lists only the latest run.
        /// </summary>
        private List<string> errorMessages = new List<string>();
        #endregion

        #region Properties

        /// <summary>
        /// Human readable name of test.
        /// </summary>
        public String DisplayName { get; set; } = "Default";

        // Checks to see if test is visable in display, if it passed or failed.
        public bool IsVisible
        {
            get { return _isVisible; }
            set
            {
                if (_isVisible == value)
                {
                    return;
                }
                _isVisible = value;
                OnPropertyChanged("IsVisible");
            }
        }
        public string Status
        {
            get
            {
                return _status;
            }
            set
            {
                if (_status != value)
                {
                    _status = value;
                    OnPropertyChanged("Status");
                }
            }
        }
        public Brush StatusColor
        {
            get
            {
                return _statusColor;
            }
            set
            {
                if (_statusColor != value)
                {
                    _statusColor = value;
                    OnPropertyChanged("StatusColor");
                }
            }
        }

        #endregion

        #region Test Helper Functions
        /// <summary>
        /// Tests call this from worker threads, and the collection is bound to the view, so the add
        /// is queued on the UI thread. The flag is set at once, before the queued add runs.
        /// </summary>
        protected void AddTestResult(NetworkResultsVM result)
        {
            Application.Current.Dispatcher.BeginInvoke(new Action(() => { TestResults.Add(result); }));
            IsVisible = true;
        }

        /// <summary>
        /// The error list is emptied immediately, but the results are emptied only when the
        /// dispatcher reaches the queued clear.
        /// </summary>
        protected void ClearTestResult()
        {
            errorMessages.Clear();
            Application.Current.Dispatcher.BeginInvoke(new Action(() => { TestResults.Clear(); }));
        }

        /// <summary>
        /// Sets Error if any recorded result is unavailable, otherwise Passed. With no addresses or
        /// no failures the result is Passed. This replaces any Failed set during the run.
        /// </summary>
        protected void UpdateStatus()
        {
            Application.Current.Dispatcher.BeginInvoke(new Action(() => { Status = TestResults.Any(nr => nr != null && nr.IsAvailable == false) ? "Error" : "Passed"; }));
        }
        protected void UpdateStatusColor()
        {
            // Applies the same rule as UpdateStatus: the error brush if any result is unavailable,
            // otherwise the passed brush.
            Application.Current.Dispatcher.BeginInvoke(new Action(() => { StatusColor = TestResults.Any(nr => nr != null && nr.IsAvailable == false) ? (SolidColorBrush)new BrushConverter().ConvertFrom("#DC5034") : (SolidColorBrush)new BrushConverter().ConvertFrom("#00A599"); }));
        }
        #endregion

        #region Commands
        public ICommand ResultsCommand { get; set; }
        public ICommand TestCommand { get; set; }
        #endregion

        #region Constructor
        /// <summary>
        /// Both commands are created here, and the address list is kept as the same list object
        /// that was passed in.
        /// </summary>
        public BaseTestVM(List<string> testURIs)
        {
            TestCommand = new RelayCommand(Test);
            ResultsCommand = new RelayCommand(DisplayResults);
            TestURIs = testURIs;
        }
        #endregion

        #region Methods
        /// <summary>
        /// Opens a modal window over this group's live results collection.
        /// </summary>
        public void DisplayResults(object param)
        {
            ResultWindow resultWindow = new ResultWindow();
            resultWindow.DataContext = new ResultWindowVM(TestResults);
            resultWindow.ShowDialog();
        }
        public void addErrorMessage(string errorIN)
        {
            errorMessages.Add(errorIN);
        }
        /// <summary>
        /// Returns the live list, which the next run clears, so Report sees messages from the
        /// latest run only.
        /// </summary>
        public List<String> getErrorMessage()
        {
            return errorMessages;
        }
        #endregion

        #region Abstract
        protected List<string> TestURIs { get; set; }
        public abstract void Test(object param);
        /// <summary>
        /// Starts true so the first call from MainResultsVM.Test runs the test. A test that is
        /// still running keeps it false and is skipped by the next round.
        /// </summary>
        private bool _testComplete = true;
        public bool TestComplete
        {
            get { return _testComplete; }
            set
            {
                if (_testComplete != value)
                {
                    _testComplete = value;
                    OnPropertyChanged("TestComplete");

                }
            }
        }
        #endregion
    }


}
