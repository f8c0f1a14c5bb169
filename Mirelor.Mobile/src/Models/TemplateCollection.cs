using System;
using System.ComponentModel;

namespace Mirelor.Mobile.Models
{
    /// <summary>
    /// Holds one alert list for a templated view, along with flags for data present, closed, and no
    /// data. Every setter raises a change notice, even when the value is unchanged, and the flags
    /// are independent of each other, so code that sets one must set the others itself.
    /// </summary>
    public class TemplateCollection : INotifyPropertyChanged
    {
        private System.Collections.ObjectModel.ObservableCollection<AlertData> _obscollection;

        private bool _isDataAvailable;
        private bool _isClosed;
        private bool _isNoDataAvailable;

        public System.Collections.ObjectModel.ObservableCollection<AlertData> Obscollection
        {
            get
            {
                return _obscollection;
            }
            set
            {
                // Replacing the collection raises a notice; adding or removing alerts in it is
                // reported by the ObservableCollection itself.
                _obscollection = value;
                NotifyPropertyChanged("Obscollection");
            }
        }

        public bool IsDataAvailable
        {
            get
            {
                return _isDataAvailable;
            }
            set
            {
                _isDataAvailable = value;
                NotifyPropertyChanged("IsDataAvailable");
            }
        }

        public bool IsClosed
        {
            get
            {
                return _isClosed;
            }
            set
            {
                _isClosed = value;
                NotifyPropertyChanged("IsClosed");
            }
        }

        public bool IsNoDataAvailable
        {
            get
            {
                return _isNoDataAvailable;
            }
            set
            {
                _isNoDataAvailable = value;
                NotifyPropertyChanged("IsNoDataAvailable");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(String PropertyName)
        {
            // Skips raising when nothing is subscribed.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(PropertyName));
            }
        }
    }
}
