/*
 * Wraps a test group's results for the result window. It holds the same collection instance, so
 * changes to it also appear in the window.
 */
using System.Collections.ObjectModel;

namespace NetworkTestTool.ViewModel
{
    public class ResultWindowVM : ViewModelBase
    {
        public ObservableCollection<NetworkResultsVM> Results { get; set; }
        public ResultWindowVM(ObservableCollection<NetworkResultsVM> networkResults)
        {
            Results = networkResults;
        }

    }
}
