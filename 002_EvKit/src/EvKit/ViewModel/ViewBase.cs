/*
 * Base view model that holds two shared flags, loading in progress and initialization ready, whose
 * setters notify bindings through the MVVM Light base class; a separate event lets derived view
 * models signal changes by property name.
 */
using System.ComponentModel;
using GalaSoft.MvvmLight;


namespace EvKit.ViewModel
{
    public class ViewBase : ViewModelBase, INotifyPropertyChanged
    {
        // Propertychanged event for child binding
        public event PropertyChangedEventHandler PropertyChangedEvent;

        /// <summary>
        /// Raises only PropertyChangedEvent, not the base class's PropertyChanged, so bindings on
        /// the standard interface event do not see these calls.
        /// </summary>
        public void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChangedEvent != null)
            {
                PropertyChangedEvent(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        bool _loadingOngoing;
        public bool LoadingOngoing
        {
            get
            {
                return _loadingOngoing;
            }
            set
            {
                _loadingOngoing = value;
                // Raised on every set, even when the value is unchanged.
                RaisePropertyChanged(() => LoadingOngoing);
            }
        }

        bool _initializationReady;
        public bool InitializationReady
        {
            get
            {
                return _initializationReady;
            }
            set
            {
                _initializationReady = value;
                RaisePropertyChanged(() => InitializationReady);
            }
        }
    }
}
