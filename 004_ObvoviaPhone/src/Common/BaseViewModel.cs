using System.ComponentModel;

namespace Obvovia.Phone.Common
{
    /// <summary>
    /// Base of the view models: raises PropertyChanged on the calling thread.
    /// </summary>
    public abstract class BaseViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The dispatcher of the view that shows this view model.
        /// </summary>
        public IDispatcher Context { get; set; }

        protected void RaisePropertyChanged(string propertyName)
        {
            var handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
