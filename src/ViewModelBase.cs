using System.ComponentModel;

namespace NetworkTestTool
{
    /// <summary>
    /// Base of every view model: raises PropertyChanged for the bindings of the views.
    /// </summary>
    public abstract class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
