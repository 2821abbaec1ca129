/*
 * A per-row view model for a table bound to MainViewModel. The constructor subscribes to the main
 * view model's PropertyChanged and sets the main window's digital output column width. Later
 * notifications either re-raise IsEnabled for rows with IsEnabledString or recompute the column
 * width for rows without it. IsEnabled and ToggleButtonEnabled read and write flag collections
 * held by the main view model, using IsEnabledString or PlotterDict to locate the slot. Dispose or
 * UnsubscribePropertyChangedEventHandler must be called to drop the subscription.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace EvKit
{
    /// <summary>
    /// Each instance stays referenced by the main view model's PropertyChanged event until it is
    /// disposed or unsubscribed.
    /// </summary>
    public class DynamicTableDataItem : INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// Makes Dispose idempotent, so the handler is removed at most once.
        /// </summary>
        private bool _disposed = false;      // To detect redundant calls
        private string valueProperty;        // variable to store all control/sensing values in ViewModel
        private Dictionary<string, object> pDict;
        private Dictionary<string, int> tooglebuttonContentDict;
        private bool _ispullup;
        private Dictionary<string, int> tooglebuttonOutputContentDict;
        private int _gpioPins;
        private double _pwmValue;
        /// <summary>
        /// Must be non-null: the constructor dereferences it immediately through
        /// SetDigitalOutputColumnVisibility.
        /// </summary>
        MainViewModel mvm = null;
        private bool toggleButtonEnabled = true;


        /// <summary>
        /// Initializes a new instance of the <see cref="DynamicTableDataItem"/> class.
        /// </summary>
        /// <param name="mainViewModel">The main view model.</param>
        public DynamicTableDataItem(MainViewModel mainViewModel)
        {
            mvm = mainViewModel;
            mainViewModel.PropertyChanged += OnPropertyChangedEvent;
            // The width is computed once here because afterwards it only changes when one of the
            // two watched properties is raised.
            SetDigitalOutputColumnVisibility();
        }
        public event PropertyChangedEventHandler PropertyChanged;

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// With disposing false the unsubscribe is skipped, but the flag is still set, so a later
        /// Dispose(true) does nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing )
        {
            if ( !_disposed )
            {
                if ( disposing )
                {
                    // Dispose managed resources.
                    UnsubscribePropertyChangedEventHandler();
                }

                _disposed = true;
            }
        }

        /// <summary>
        /// Unsubscribes from PropertyChangedEventHandler.
        /// </summary>
        public void UnsubscribePropertyChangedEventHandler()
        {
            if (mvm != null)
            {
                mvm.PropertyChanged -= OnPropertyChangedEvent;
            }
        }
        protected void RaisePropertyChanged(string property)
        {
            // Copying to a local keeps the null check and the invocation on the same delegate even
            // if a handler is removed in between.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(property));
        }

        private void OnPropertyChangedEvent(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (IsEnabledString != null)
            {
                // For IsEnabledString "DigPots[2]" the prefix is "DigPots", so any change to the
                // whole DigPots collection refreshes IsEnabled, whatever the index.
                if (e.PropertyName == IsEnabledString.Split('[').First())
                {
                    RaisePropertyChanged("IsEnabled");
                }
            }
            else if (e.PropertyName == "DigitalOutputEnabled" || e.PropertyName == "FFTPlotterInUse")
            {
                SetDigitalOutputColumnVisibility();
            }
        }

        /// <summary>
        /// Sets the setDigitalOutputColumnWidth to either 0 for hiding or infinity for showing
        /// Hide the Output column in sensing table by setting column width to 0
        /// if digitalOutput mode is disabled manually, or if FFT plotter is selected
        /// </summary>
        private void SetDigitalOutputColumnVisibility()
        {
            // The column is shown only when DigitalOutputEnabled is true and FFTPlotterInUse is
            // false. For example, enabled with the FFT plotter in use gives MaxWidth 0.
            bool setDigitalOutputColumnWidth = true;
            if (!mvm.DigitalOutputEnabled)
            {
                setDigitalOutputColumnWidth = false;
            }
            if (mvm.FFTPlotterInUse)
            {
                setDigitalOutputColumnWidth = false;
            }
            if (setDigitalOutputColumnWidth)
            {
                // Positive infinity removes the cap, so the column sizes normally again.
                mvm.myMainWindow.DigitalValueColumn.MaxWidth = double.PositiveInfinity;
            }
            else
            {
                mvm.myMainWindow.DigitalValueColumn.MaxWidth = 0;
            }
        }

        /// <summary>
        /// only applied to plotting for Value property
        /// </summary>
        public string ValueProperty
        {
            get
            {
                return valueProperty;
            }

            set
            {
                // While the plotter is paused, assignments are dropped without notification, so
                // the displayed value stays frozen.
                if( !mvm.PausePlotter )
                {
                    valueProperty = value;
                    RaisePropertyChanged("ValueProperty");
                }
            }
        }
        public string ToggleButtonContent
        {
            get; set;
        }
        public string ControlButtonContent
        {
            get; set;
        }
        public string PWMControlButtonContent
        {
            get; set;
        }
        public string ADCButtonContent
        {
            get; set;
        }
        public string macroGroup
        {
            get; set;
        }

        public ObservableCollection<MacroData> MacroItems
        {
            get;
            set;
        }
        public ObservableCollection<MacroData> MacroItemsRadio
        {
            get;
            set;
        }

        public bool IsPullup
        {
            get
            {
                return _ispullup;
            }
            set
            {
                _ispullup = value;
                RaisePropertyChanged("IsPullup");
            }
        }

        public string doc
        {
            get; set;
        }
        public int GPIO1
        {
            get; set;
        }
        public string pwmName
        {
            get; set;
        }
        public int pwm_freq
        {
            get; set;
        }
        public int pwm_duty
        {
            get; set;
        }
        public string polarity
        {
            get; set;
        }
        public int pwmGPIO1
        {
            get; set;
        }
        public Dictionary<string, int> ToogleButtonOuputContentDict
        {
            get
            {
                return tooglebuttonOutputContentDict;
            }
            set
            {
                tooglebuttonOutputContentDict = value;
                RaisePropertyChanged("ToogleButtonOuputContentDict");
            }
        }

        public int GPIOPins
        {
            get
            {
                return _gpioPins;
            }
            set
            {
                _gpioPins = value;
                RaisePropertyChanged("GPIOPins");
            }
        }

        public double PWMValue
        {
            get
            {
                return _pwmValue;
            }
            set
            {
                _pwmValue = value;
                RaisePropertyChanged("PWMValue");
            }
        }

        public bool ToggleButtonEnabled
        {
            get
            {
                return toggleButtonEnabled;
            }
            set
            {
                // Two-step lookup: find ToggleButtonContent's position in sub_channels, then read
                // the line index at that position. With sub_channels ["A","B"], line indexes [3,5]
                // and content "B", c_index is 1 and i is 5. An unmatched name gives -1, and the
                // list indexer then throws ArgumentOutOfRangeException.
                int c_index = ((List<string>)PlotterDict["sub_channels"]).FindIndex(FindMatchingSubChannelIndex);
                int i = ((List<int>)PlotterDict["sub_channel_line_indexes"])[c_index];
                // Writes into the main view model's shared collection before updating the local
                // field.
                mvm.DTableEnable[i] = value;
                toggleButtonEnabled = value;
                RaisePropertyChanged("ToggleButtonEnabled");
                // IsEnabled is raised as well so bindings reread it after the shared flag changes.
                RaisePropertyChanged("IsEnabled");
            }
        }

        public bool ToggleButtonEnabledControl
        {
            get
            {
                // Reading has a side effect: it overwrites the shared toggleButtonEnabled field
                // with the pull-up state.
                toggleButtonEnabled = _ispullup;
                return toggleButtonEnabled;
            }
            set
            {
                // Hands the main view model a single-entry dictionary keyed by
                // ControlButtonContent with the new state. It also keeps _ispullup and
                // toggleButtonEnabled in step, so all four dependent properties are raised.
                mvm.ToogleButtonContent = new Dictionary<string, bool> { { ControlButtonContent, value } };
                _ispullup = value;
                toggleButtonEnabled = value;
                RaisePropertyChanged("ToggleButtonEnabled");
                RaisePropertyChanged("IsEnabled");
                RaisePropertyChanged("IsPullup");
                RaisePropertyChanged("ToggleButtonEnabledControl");
            }
        }

        /// <summary>
        /// Predicate for FindIndex in ToggleButtonEnabled; it matches on exact, case-sensitive
        /// string equality.
        /// </summary>
        private bool FindMatchingSubChannelIndex(string subChannelName)
        {
            if (subChannelName == ToggleButtonContent)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// For example "DigPots[2]" where DigPots is the property name and 2 is the index
        /// </summary>
        public string IsEnabledString
        {
            get; set;
        }

        public Dictionary<string, int> ToogleButtonContentDict
        {
            get
            {
                return tooglebuttonContentDict;
            }
            set
            {
                tooglebuttonContentDict = value;
                RaisePropertyChanged("ToogleButtonContentDict");
            }
        }

        public bool IsEnabled
        {
            get
            {
                String propertyName = IsEnabledString.Split('[').First();
                // For "DigPots[2]", the last split part is "2]". Replacing ']' with a space gives
                // "2 ", and Int32.Parse accepts the trailing whitespace and returns 2. A null
                // IsEnabledString throws here.
                int index = Int32.Parse(IsEnabledString.Split('[').Last().Replace(']', ' '));
                // The named property on the main view model must be an ObservableCollection<bool>
                // and the index must be within its range, otherwise the cast or indexer throws.
                bool isEnabled = ((ObservableCollection<bool>)mvm.GetPropertyValue(propertyName))[index];
                return isEnabled;
            }
        }
        /// <summary>
        /// ToggleButtonEnabled expects this to hold "sub_channels" as List&lt;string&gt; and
        /// "sub_channel_line_indexes" as List&lt;int&gt;, aligned by position.
        /// </summary>
        public Dictionary<string, object> PlotterDict
        {
            get
            {
                return pDict;
            }
            set
            {
                pDict = value;
                RaisePropertyChanged("PlotterDict");
            }
        }
    }
}
