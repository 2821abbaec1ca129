/*
 * Declares the nested types the view model binds or serializes: configuration-key status, command
 * scripts read from JSON, GPIO and PWM settings, calibration results, and a JSON resolver that can
 * ignore or rename properties. Holds the plot state as static fields, so every MainViewModel
 * instance shares the same axes, lines and colors. Bindable properties raise change notifications
 * for WPF bindings, and AutoScaling switches the vertical axis between automatic and fixed ranges.
 * RefreshPlot throttles redraws and hands them to the UI dispatcher. MacroButtonClicked starts or
 * cancels macro runs through the shared tokenCancel2 source.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.IO;
using System.Windows;
using System.Linq;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using Newtonsoft.Json;
using System.Collections.ObjectModel;
using MathNet.Numerics.IntegralTransforms;
using NCalc;
using System.Diagnostics.Contracts;
using System.Threading;
using System.Windows.Forms;
using Polly;
using Newtonsoft.Json.Linq;
using System.Windows.Controls;
using Microsoft.Win32;
using Application = System.Windows.Application;
using MenuItem = System.Windows.Controls.MenuItem;
using Notifications.Wpf;

namespace EvKit
{
    public partial class MainViewModel : INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// It is used for creating the pop up Window
        /// </summary>
        public static TriggeredPopUpWindow popUpWindow = null;
        /// <summary>
        /// Static, so it is shared by all instances and stays null until something assigns a
        /// window.
        /// </summary>
        public static TriggeredODRPopUpWindow ODRPopUpWindow = null;
        private static string ODRWarningMessage = "";
        /// <summary>
        /// Bindable status of one configuration key. The six bool flags raise PropertyChanged only
        /// when the value actually changes, so a repeated assignment does not refresh bindings.
        /// Doc, DocWithTitle, File, FullName and Name are plain auto-properties, so changing them
        /// after binding does not update the UI.
        /// </summary>
        public class ConfigKey : INotifyPropertyChanged
        {
            private bool _isNewUpdateAvailable;
            private bool _loadingOnGoing;
            private bool _errorStatusConfigCheck;
            private bool _isInternetConnectionOffline;
            private bool _isConfigKeyAvailableOffline;
            private bool _isConfigKeyExistLocally;

            public string Doc { get; set; }

            public string DocWithTitle { get; set; }

            public string File { get; set; }

            public string FullName { get; set; }

            public string Name { get; set; }

            /// <summary>
            /// The public name differs from the backing field's name, and the notification uses
            /// nameof, so bindings must use IsConfigExistLocally.
            /// </summary>
            public bool IsConfigExistLocally
            {
                get { return _isConfigKeyExistLocally; }
                set
                {
                    if (_isConfigKeyExistLocally != value)
                    {
                        _isConfigKeyExistLocally = value;
                        OnPropertyChanged(nameof(IsConfigExistLocally));
                    }
                }
            }

            public bool IsConfigKeyAvailableOffline
            {
                get { return _isConfigKeyAvailableOffline; }
                set
                {
                    if (_isConfigKeyAvailableOffline != value)
                    {
                        _isConfigKeyAvailableOffline = value;
                        OnPropertyChanged(nameof(IsConfigKeyAvailableOffline));
                    }
                }
            }

            public bool IsNewUpdateAvailable
            {
                get { return _isNewUpdateAvailable; }
                set
                {
                    if (_isNewUpdateAvailable != value)
                    {
                        _isNewUpdateAvailable = value;
                        OnPropertyChanged(nameof(IsNewUpdateAvailable));
                    }
                }
            }

            public bool ErrorStatusConfigCheck
            {
                get { return _errorStatusConfigCheck; }
                set
                {
                    if (_errorStatusConfigCheck != value)
                    {
                        _errorStatusConfigCheck = value;
                        OnPropertyChanged(nameof(ErrorStatusConfigCheck));
                    }
                }
            }

            /// <summary>
            /// Bindings must use the spelling LoadingOngoing, since that is the name passed to the
            /// notification.
            /// </summary>
            public bool LoadingOngoing
            {
                get { return _loadingOnGoing; }
                set
                {
                    if (_loadingOnGoing != value)
                    {
                        _loadingOnGoing = value;
                        OnPropertyChanged(nameof(LoadingOngoing));
                    }
                }
            }

            public bool IsInternetConnectionOffline
            {
                get { return _isInternetConnectionOffline; }
                set
                {
                    if (_isInternetConnectionOffline != value)
                    {
                        _isInternetConnectionOffline = value;
                        OnPropertyChanged(nameof(IsInternetConnectionOffline));
                    }
                }
            }

            /// <summary>
            /// Occurs when a property value changes.
            /// </summary>
            public event PropertyChangedEventHandler PropertyChanged;

            /// <summary>
            ///  Called to raise PropertyChanged event.
            /// </summary>
            protected virtual void OnPropertyChanged(string propertyName)
            {
                // With no subscribers the null-conditional call does nothing, so setting a flag
                // before any binding attaches is harmless.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #region classes
        /// <summary>
        /// One row of current Ax/Ay values. CurrentPosition is get-only with a fixed label, so
        /// every row shows the same text in that column.
        /// </summary>
        public class LiveRowData
        {
            public double Ax { get; set; }
            public double Ay { get; set; }
            public string CurrentPosition { get; } = "Current value";
        }

        public class CalibratedDataValueClass
        {
            public double Axi { set; get; }
            public double Ayi { set; get; }
        }

        /// <summary>
        /// pullup (string) and PullUp (int) are independent properties whose names differ only in
        /// case, so setting one never changes the other.
        /// </summary>
        public class GPIO
        {
            public int gpio1 { get; set; }
            public string pullup { get; set; }
            public string name { get; set; }
            public string polarity { get; set; }
            public string doc { get; set; }
            public string drive { get; set; }
            public int PullUp { get; set; }
        }

        public class PWM
        {
            public string name { get; set; }
            public string doc { get; set; }
            public int gpio1 { get; set; }
            public int pwm_freq { get; set; }
            public int pwm_duty { get; set; }
            public string polarity { get; set; }
        }

        /// <summary>
        /// Root of a JSON command script whose "obj_content" array holds the individual steps.
        /// </summary>
        public class DataModel
        {
            [JsonProperty("obj_content")]
            public List<obj_content> obj_content { get; set; }
        }

        /// <summary>
        /// name, value and delay are typed object so JSON can supply either a number or a string.
        /// Newtonsoft then gives a primitive such as long, double or string, or a JToken for nested
        /// arrays or objects. address is an int, so a non-integer JSON value for it fails
        /// deserialization.
        /// </summary>
        public class obj_content
        {
            [JsonProperty("cmd")]
            public string cmd { get; set; }

            [JsonProperty("part")]
            public string part { get; set; }

            [JsonProperty("name")]
            public object name { get; set; }

            [JsonProperty("address")]
            public int address { get; set; }

            [JsonProperty("value")]
            public object value { get; set; }

            [JsonProperty("delay")]
            public object delay { get; set; }
        }

        public class CalibratedDataClass
        {
            public int Ax { get; set; }
            public int Ay { get; set; }
            public double InclinometerAverage { get; set; }
            public int position { get; set; }
        }

        /// <summary>
        /// Serializes as {"axis1":{offset,gain},"axis2":{offset,gain}} instead of using the C#
        /// property names.
        /// </summary>
        public class DataWriteToFileClass
        {
            [JsonProperty(PropertyName = "axis1")]
            public offsetGain acc_x { get; set; }

            [JsonProperty(PropertyName = "axis2")]
            public offsetGain acc_y { get; set; }
        }

        public class offsetGain
        {
            public double offset { get; set; }
            public double gain { get; set; }
        }

        /// <summary>
        /// Lets callers register, per declaring type, JSON properties to skip when writing or to
        /// rename. Register ignores and renames before the resolver first handles a type, because
        /// DefaultContractResolver caches each type's contract after building it.
        /// </summary>
        public class PropertyRenameAndIgnoreSerializerContractResolver : Newtonsoft.Json.Serialization.DefaultContractResolver
        {
            private readonly Dictionary<Type, HashSet<string>> _ignores;
            private readonly Dictionary<Type, Dictionary<string, string>> _renames;

            public PropertyRenameAndIgnoreSerializerContractResolver()
            {
                _ignores = new Dictionary<Type, HashSet<string>>();
                _renames = new Dictionary<Type, Dictionary<string, string>>();
            }

            /// <summary>
            /// Names are matched against the JSON name that base.CreateProperty produced, so an
            /// attribute-renamed property must be ignored as "axis1", not "acc_x". Duplicate names
            /// collapse in the HashSet.
            /// </summary>
            public void IgnoreProperty(Type type, params string[] jsonPropertyNames)
            {
                if (!_ignores.ContainsKey(type))
                    _ignores[type] = new HashSet<string>();

                foreach (var jsonPropertyName in jsonPropertyNames)
                    _ignores[type].Add(jsonPropertyName);
            }

            /// <summary>
            /// The key is also the JSON name after attributes are applied. Calling again for the
            /// same name overwrites the earlier target.
            /// </summary>
            public void RenameProperty(Type type, string propertyName, string newJsonPropertyName)
            {
                if (!_renames.ContainsKey(type))
                    _renames[type] = new Dictionary<string, string>();

                _renames[type][propertyName] = newJsonPropertyName;
            }

            /// <summary>
            /// The ignore check runs before the rename, so both lookups use the original JSON name.
            /// Both lookups use DeclaringType, so an inherited property must be registered under
            /// the base class that declares it, not under the derived type.
            /// </summary>
            protected override Newtonsoft.Json.Serialization.JsonProperty CreateProperty(System.Reflection.MemberInfo member, MemberSerialization memberSerialization)
            {
                var property = base.CreateProperty(member, memberSerialization);

                // ShouldSerialize only affects writing, so an ignored property is still filled
                // when reading JSON.
                if (IsIgnored(property.DeclaringType, property.PropertyName))
                    property.ShouldSerialize = i => false;

                string newJsonPropertyName;
                if (IsRenamed(property.DeclaringType, property.PropertyName, out newJsonPropertyName))
                    property.PropertyName = newJsonPropertyName;

                return property;
            }

            private bool IsIgnored(Type type, string jsonPropertyName)
            {
                if (!_ignores.ContainsKey(type))
                    return false;

                return _ignores[type].Contains(jsonPropertyName);
            }

            private bool IsRenamed(Type type, string jsonPropertyName, out string newJsonPropertyName)
            {
                Dictionary<string, string> renames;

                // Short-circuits when the type has no renames. The out parameter must be assigned
                // on every path, hence the explicit null.
                if (!_renames.TryGetValue(type, out renames) || !renames.TryGetValue(jsonPropertyName, out newJsonPropertyName))
                {
                    newJsonPropertyName = null;
                    return false;
                }

                return true;
            }
        }

        #endregion

        #region Property setting

        private static MenuItem currentlyExecutedMacroMenuItem = null;
        private static string currentlyExecutedMacroName = "";
        /// <summary>
        /// Static lock object, so any locking on it serializes macro work across all view model
        /// instances.
        /// </summary>
        private static object macroExecutionLock = new object();


        /// <summary>
        /// These setters notify even when the value is unchanged, unlike Averaging, so every
        /// assignment refreshes bindings.
        /// </summary>
        public string DataHdr
        {
            get { return dataHdr; }
            set
            {
                dataHdr = value;
                RaisePropertyChanged("DataHdr");
            }
        }

        public string DataFmt
        {
            get { return dataFmt; }
            set
            {
                dataFmt = value;
                RaisePropertyChanged("DataFmt");
            }
        }

        public int DataODR
        {
            get { return dataODR; }
            set
            {
                dataODR = value;
                RaisePropertyChanged("DataODR");
            }
        }

        public string DataType
        {
            get { return dataType; }
            set
            {
                dataType = value;
                RaisePropertyChanged("DataType");
            }
        }


        /// <summary>
        /// Only replacing the list notifies. Adding to or removing from the existing list does not
        /// update bindings.
        /// </summary>
        public List<string> DataHdrs
        {
            get { return dataHdrs; }
            set
            {
                dataHdrs = value;
                RaisePropertyChanged("DataHdrs");
            }
        }

        public List<string> DataFmts
        {
            get { return dataFmts; }
            set
            {
                dataFmts = value;
                RaisePropertyChanged("DataFmts");
            }
        }

        public List<int> DataODRs
        {
            get { return dataODRs; }
            set
            {
                dataODRs = value;
                RaisePropertyChanged("DataODRs");
            }
        }

        public List<string> DataTypes
        {
            get { return dataTypes; }
            set
            {
                dataTypes = value;
                RaisePropertyChanged("DataTypes");
            }
        }

        public bool AutoScaling
        {
            get
            {
                return autoScaling;
            }
            set
            {
                autoScaling = value;

                // Turning scaling off leaves the axis at a fixed range. For the FFT plotter with
                // data minimum 5 and maximum 80, it zooms to 5–80. With a data minimum of 0 or
                // below, setAxisRange picks the range instead.
                if (value == true)
                {
                    enableAutoScaling();
                }
                else
                {
                    if (FFTPlotterInUse == true)
                    {
                        if (plotterAxis.DataMinimum > 0)
                            plotterAxis.Zoom(plotterAxis.DataMinimum, plotterAxis.DataMaximum);
                        else
                            setAxisRange();
                    }
                    else
                        setAxisRange();
                }
                // Raised after the axis has been adjusted, so listeners see the new state once the
                // range change is done.
                RaisePropertyChanged("AutoScaling");
            }
        }

        public bool Averaging
        {
            get
            {
                return averaging;
            }
            set
            {
                // DataRangeToolTip is computed from Averaging, so it has to be re-announced
                // whenever Averaging changes.
                if (averaging != value)
                {
                    averaging = value;
                    RaisePropertyChanged("Averaging");
                    RaisePropertyChanged("DataRangeToolTip");
                }
            }
        }

        public string DataRangeToolTip
        {
            get
            {
                string tooltip = "Maximum number of shown data points";

                if (Averaging)
                    tooltip += "\nNOTE: Because of high speed, data is currently averaged so that the plotter is able to draw the points";

                return tooltip;
            }
        }

        #endregion

        #region GUI
        private static List<Dictionary<string, object>> plotterData = new List<Dictionary<string, object>>();
        private static List<LineSeries> plotterLines = new List<LineSeries>();
        /// <summary>
        /// Bounds zooming and panning to ±2.147483647E7, and never lets the visible span shrink
        /// below 0.1.
        /// </summary>
        private static LinearAxis plotterAxis = new LinearAxis { Position = AxisPosition.Left, AbsoluteMinimum = -2.147483647E7, AbsoluteMaximum = 2.147483647E7, MinimumRange = 0.1 };
        private static MyLinearXAxis plotterAxisBottomLinear = new MyLinearXAxis { Position = AxisPosition.Bottom, IsAxisVisible = false, IsZoomEnabled = false, IsPanEnabled = false };
        /// <summary>
        /// A logarithmic axis cannot show zero or negative values, so AbsoluteMinimum keeps it at 1
        /// or above.
        /// </summary>
        private static MyLogarithmicXAxis plotterAxisBottomLogarithmic = new MyLogarithmicXAxis { Position = AxisPosition.Bottom, IsAxisVisible = false, IsZoomEnabled = false, IsPanEnabled = false, Minimum = 0, AbsoluteMinimum = 1 };
        private static MyBottomAxis plotterAxisBottom;
        private static long refreshingPlot = 0;
        private static PlotModel plotModel = new PlotModel();
        private static int samplesPerPoint = 1;
        private static int sampleCount = 0;
        /// <summary>
        /// Initial count 1 makes each semaphore an async mutex that admits one holder at a time.
        /// </summary>
        private static readonly SemaphoreSlim httpSemaphoreSlim = new SemaphoreSlim(initialCount: 1);
        private static readonly SemaphoreSlim productFamilyChangeSemaphoreSlim = new SemaphoreSlim(initialCount: 1);
        private static List<string> BoardConfigDeviceList = new List<string>();
        private static List<string> supportedDeviceNameList = new List<string>() { "i2c", "spi", "uart", "lin" };
        private static object streamConfigFilePathsLock = new object();
        private static double strokeThickness = 1.6;

        // Red -> Green -> Bue -> Orange -> Navy -> Purple -> Black -> Brown -> Gray
        private static OxyColor[] colorList = new OxyColor[] { OxyColors.Red, OxyColors.SeaGreen, OxyColors.RoyalBlue, OxyColors.Orange, OxyColors.DarkBlue, OxyColors.Purple, OxyColors.Black, OxyColors.Brown, OxyColors.Gray };

        #endregion


        #region method

        /// <summary>
        /// Redraws at most once per 17 ms of the timer. With the last redraw at 100 ms, a call at
        /// 110 is dropped and a call at 117 redraws and stores 117. Dropped calls are not queued,
        /// so the newest data appears only on a later call or a forced one. force only bypasses the
        /// refreshPlot flag, not the time gate.
        /// </summary>
        private void RefreshPlot(bool force = false)
        {
            if (refreshPlot || force)
            {
                var time = timer.ElapsedMilliseconds;

                // 17 ms = 60 fps
                if (Math.Abs(time - refreshingPlot) >= 17)
                {
                    refreshingPlot = time;

                    // InvokeAsync queues the redraw on the UI thread without blocking the caller,
                    // which may be a data thread. InvalidatePlot(true) makes OxyPlot re-read the
                    // series data.
                    myMainWindow.Dispatcher.InvokeAsync(() =>
                    {
                        myMainWindow.MyPlot.InvalidatePlot(true);
                    });

                }
            }
        }

        private static object notificationLock = new object();

        #endregion

        /// <summary>
        /// Reflects over the public properties and throws InvalidOperationException when none has
        /// exactly that name.
        /// </summary>
        public object GetPropertyValue(string propertyName) => GetType().GetProperties().Single(pi => pi.Name == propertyName).GetValue(this, null);

        #region methods for calling macro settings from user interface
        /// <summary>
        /// async void, so the caller cannot await the run or catch its exceptions. start=false
        /// cancels the run tied to the current token source. start=true installs a new source, so
        /// the new run begins uncancelled and a later stop targets only that run.
        /// </summary>
        public async void MacroButtonClicked(dynamic macroContent, MenuItem macroMenuItem, bool start, string macroButtonName)
        {
            // Makes sure a stop pressed before any start has a source to cancel.
            if (tokenCancel2 == null)
            {
                tokenCancel2 = new CancellationTokenSource();
            }
            if (start == false)
            {
                if (tokenCancel2 != null)
                {
                    tokenCancel2.Cancel();
                }
                return;
            }

            tokenCancel2 = new CancellationTokenSource();

            await executeMacroOperations(macroContent, tokenCancel2, macroMenuItem, macroButtonName);
        }

        #endregion


        /// <summary>
        /// Method to dispose Dynamic dictionary references to release the memory
        /// </summary>
        /// <param name="dynamicDict"></param>
        public void DisposeDynamicDictionaryReferences(ObservableCollection<DynamicTableDataItem> dynamicDict)
        {
            // Disposes each item but leaves it in the collection, so the caller must clear or
            // replace the collection before it is bound again.
            foreach (DynamicTableDataItem item in dynamicDict)
            {
                item.Dispose();
            }
        }
    }
}
