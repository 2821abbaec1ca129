/*
 * Holds the data shapes and small helpers for the kit's UI. These are a chain of sensor and bus
 * configuration records (defaults, then common bus fields, then one class per bus type), version
 * records, a timestamped notification payload, a locked queue that fires a callback on each
 * enqueue, and two OxyPlot x-axes that turn sample-position coordinates into frequency labels.
 * MyBottomAxis forwards styling and resizing to whichever of those two axes is currently in the
 * main view model's plot. StreamMenuItemViewModel writes its stream choice back into that same
 * view model when its command runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows.Input;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using Connection;


namespace EvKit
{
    /// <summary>
    /// Base of the configuration record chain; every bus-specific node below inherits these sensor
    /// defaults through BaseBus1Node, so a property added here appears on all of them.
    /// </summary>
    public class SensorDefaultsNode
    {
        public string Polarity { get; set; }
        public string Pullup { get; set; }
        public byte[] Axis_Map { get; set; }
        public byte Protocol { get; set; }
        public byte Adc_Msg_Resolution_Int { get; set; }
        public byte Adc_Msg_Gain_Enum { get; set; }
        public byte Adc_Msg_Conversion_Time_Us { get; set; }
        public byte Adc_Msg_Oversampling_Enum { get; set; }
        public float Adc_Gain { get; set; }
        public float Adc_Ref_V { get; set; }
        public float Adc_Offset_V { get; set; }
    }

    /// <summary>
    /// Fields shared by every bus node type; each subclass adds only the addressing, pin and
    /// protocol fields for its own bus.
    /// </summary>
    public class BaseBus1Node : SensorDefaultsNode
    {
        public byte Target { get; set; }
        public short Freq { get; set; }
        public string Name { get; set; }
        public string Doc { get; set; }
        public byte SPI_Mode { get; set; }
        public int Write_delay { get; set; }
    }

    public class I2CNode : BaseBus1Node
    {
        public byte SAD { get; set; }
        public byte Gpio1 { get; set; }
        public byte Gpio2 { get; set; }
        /// <summary>
        /// Declares its own Protocol, which hides the inherited SensorDefaultsNode.Protocol; code
        /// holding the object through a base type reads and writes the base property, a separate
        /// value from this one.
        /// </summary>
        public byte Protocol { get; set; }
        public CRC Crc { get; set; }
    }

    public class SPINode : BaseBus1Node
    {
        public byte CS { get; set; }
        public byte Gpio1 { get; set; }
        public byte Gpio2 { get; set; }
        public byte part_id { get; set; }
        public CRC Crc { get; set; }
    }

    public class UARTNode : BaseBus1Node
    {
        public byte part_id { get; set; }
        public CRC Crc { get; set; }
    }

    public class ADCNode : BaseBus1Node
    {
        public byte Gpio1 { get; set; }
        public byte Gpio2 { get; set; }
        public byte Gpio3 { get; set; }
        public byte[][] Gpio_Conf { get; set; }
    }

    public class LINNode : BaseBus1Node
    {
        public byte device_id { get; set; }
        /// <summary>
        /// As in I2CNode, this Protocol hides the inherited one, so which value is used depends on
        /// the static type the object is accessed through.
        /// </summary>
        public byte Protocol { get; set; }
    }

    public class FramesNode : BaseBus1Node
    {
        public byte frame_id { get; set; }
        public string checksum { get; set; }
    }

    public class CloudVersionClass
    {
        public string structure_type { get; set; }
        public string structure_version { get; set; }
        public string evk_min { get; set; }
        public string evk_max { get; set; }
        public string latest_fw { get; set; }
        public string url { get; set; }
    }

    public class AppVersionData
    {
        public int Major { get; set; }
        public int Minor { get; set; }
        public int Build { get; set; }
    }

    /// <summary>
    /// Event payload for status messages; the sender fills Type, Value and Description, while the
    /// time is fixed when the object is built.
    /// </summary>
    public class Notification : EventArgs
    {
        /// <summary>
        /// Captured once at construction in local time with millisecond precision, e.g.
        /// 14:03:07.125, so Time reports when the notification was created, not when it is read.
        /// </summary>
        private readonly string _time = String.Format("{0:HH:mm:ss.fff}", DateTime.Now);

        public string Type { get; set; }
        public string Value { get; set; } = "";
        public string Description { get; set; } = "";

        public string Time
        {
            get
            {
                return _time;
            }
        }
    }

    /// <summary>
    /// Thread-shared FIFO where producers call Enqueue and a consumer either calls Dequeue per item
    /// or drains everything at once with Empty; Enqueue, Dequeue, Clear and Empty all take the same
    /// lock.
    /// </summary>
    public class MyDataQueue<T>
    {
        private readonly Queue<T> queue = new Queue<T>();
        private Object LOCK = new object();
        /// <summary>
        /// Replaces any earlier callback, and passing null turns notification off; items enqueued
        /// before a callback is set trigger nothing.
        /// </summary>
        public void SetCallBack(System.Action callBackFunction)
        {
            Callback = callBackFunction;
        }
        private System.Action Callback = null;

        public virtual void Enqueue(T item)
        {
            lock(LOCK) {
                queue.Enqueue(item);

                // The callback runs on the enqueuing thread while the lock is still held, so other
                // threads' Enqueue, Dequeue, Clear and Empty wait until it returns; a callback
                // that dequeues on the same thread still gets in because the lock is re-entrant.
                if (Callback != null)
                {
                    Callback();
                }
            }
        }
        public virtual int Count
        {
            get
            {
                return queue.Count;
            }
        }
        /// <summary>
        /// Queue&lt;T&gt;.Dequeue throws InvalidOperationException when the queue is empty, so an
        /// item must be present before this is called.
        /// </summary>
        public virtual T Dequeue()
        {
            lock(LOCK) {
                var d = queue.Dequeue();

                return d;
            }
        }
        public virtual void Clear()
        {
            lock(LOCK) {
                queue.Clear();
            }
        }
        /// <summary>
        /// Copies and clears inside one lock, so an item enqueued concurrently is neither lost nor
        /// returned twice; the array is in arrival order and is empty, not null, when nothing was
        /// queued.
        /// </summary>
        public virtual T[] Empty()
        {
            T[] a = null;

            lock(LOCK) {
                a = queue.ToArray();
                queue.Clear();
            }

            return a;
        }
    }

    /// <summary>
    /// X-axis for a linear spectrum plot: data points sit at positions 0 to Length, and each label
    /// shows position times Multiplier, so the last position reads as half the output data rate
    /// after AdjustSize.
    /// </summary>
    public class MyLinearXAxis : LinearAxis
    {
        /// <summary>
        /// Both fields are static, so every MyLinearXAxis instance and the static label formatter
        /// share one Multiplier and one Length; adjusting any instance changes the labels of all of
        /// them.
        /// </summary>
        private static double multiplier = 1.0;
        private static double length = Convert.ToDouble(ConnectionInterface.defaultFFTBufferLength) / 2.0 - 1.0;
        public MyLinearXAxis()
        {
            LabelFormatter = _formatter;
            // Starting scale maps the last position to 400 until AdjustSize recomputes it from the
            // real data rate; MinorStep is kept at Length / 8, half a major step.
            Multiplier = 400.0 / Length;
            MinorStep = Length / 4.0 / 2.0;
        }
        public double Multiplier
        {
            set
            {
                multiplier = value;
            }
            get
            {
                return multiplier;
            }
        }

        public double Length
        {
            set
            {
                length = value;
            }
            get
            {
                return length;
            }
        }
        /// <summary>
        /// Recomputes the span from buffer size and display ratio, and the scale from the data
        /// rate; the return value tells whether Length changed, while Multiplier is rewritten on
        /// every call. Example: ODR 1000, bufferSize 1024, ratio 1.0 gives Length 1024 / 2 * 1 - 2
        /// = 510, MinorStep 63.75 and Multiplier 500 / 510 ≈ 0.98, so position 510 is labelled 500.
        /// </summary>
        public bool AdjustSize(int currentODR, int bufferSize, float ratio)
        {
            bool changeMade = false;
            
            // Compared exactly against the current Length below; any difference at all, however
            // small, counts as a change.
            double d = Convert.ToDouble(bufferSize) / 2.0 * ratio - 2;
            if (d != Length)
            {
                Length = d;
                MinorStep = Length / 4.0 / 2.0;
                changeMade = true;
            }

            // currentODR / 2 is integer division before the cast, so an odd rate rounds down: 1001
            // gives 500, not 500.5.
            Multiplier = (float)(currentODR / 2) / Length;
            return changeMade;
        }
        /// <summary>
        /// Turns an axis position into the displayed value, e.g. position 255 with Multiplier 500 /
        /// 510 gives 250.
        /// </summary>
        public override object GetValue(double x)
        {
            double d = x * Multiplier;

            return d;
        }

        /// <summary>
        /// Ignores OxyPlot's automatic spacing and always yields four major ticks at quarters of
        /// Length and four minor ticks halfway between them. With Length 510 the majors sit at
        /// 127.5, 255, 382.5 and 510, and the minors at 63.75, 191.25, 318.75 and 446.25. Labels
        /// are drawn at the major positions.
        /// </summary>
        public override void GetTickValues(out IList<double> majorLabelValues, out IList<double> majorTickValues, out IList<double> minorTickValues)
        {
            double step = Length / 4.0;
            majorTickValues = new List<double>();
            majorTickValues.Add(step);
            majorTickValues.Add(step * 2.0);
            majorTickValues.Add(step * 3.0);
            majorTickValues.Add(Length);

            minorTickValues = new List<double>();
            minorTickValues.Add(MinorStep);
            minorTickValues.Add(MinorStep * 3.0);
            minorTickValues.Add(MinorStep * 5.0);
            minorTickValues.Add(MinorStep * 7.0);

            majorLabelValues = majorTickValues;

        }


        /// <summary>
        /// Reads the shared static multiplier, so labels follow the latest AdjustSize of any
        /// instance; default formatting prints all the digits of the product rather than rounding.
        /// </summary>
        private static string _formatter(double d)
        {
            return String.Format("{0}", d * multiplier);
        }
    }

    /// <summary>
    /// Logarithmic counterpart of MyLinearXAxis: it uses the same position-to-frequency scaling,
    /// but tick places are chosen as frequencies from the data rate and then converted back to
    /// positions.
    /// </summary>
    public class MyLogarithmicXAxis : LogarithmicAxis
    {
        /// <summary>
        /// Static like the linear axis's fields but separate from them, so the two axis types keep
        /// independent scales.
        /// </summary>
        private static double multiplier = 1.0;
        private static double length = Convert.ToDouble(ConnectionInterface.defaultFFTBufferLength) / 2.0 - 1.0;
        /// <summary>
        /// Starts at 0, so until AdjustSize runs GetTickValues uses the lowest bracket and puts the
        /// half-rate major tick at 0.
        /// </summary>
        private static int currentODR = 0;
        public MyLogarithmicXAxis()
        {
            LabelFormatter = _formatter;
        }
        public double Multiplier
        {
            set
            {
                multiplier = value;
            }
            get
            {
                return multiplier;
            }
        }

        public double Length
        {
            set
            {
                length = value;
            }
            get
            {
                return length;
            }
        }
        public int CurrentODR
        {
            set
            {
                currentODR = value;
            }
            get
            {
                return currentODR;
            }
        }


        /// <summary>
        /// Same span and scale rules as MyLinearXAxis.AdjustSize, including the integer halving of
        /// the rate. It also stores the rate for tick selection and leaves MinorStep untouched,
        /// since minor ticks here come from fixed frequency lists.
        /// </summary>
        public bool AdjustSize(int currentODR, int bufferSize, float ratio)
        {
            bool changeMade = false;

            double d = Convert.ToDouble(bufferSize) / 2.0 * ratio - 2;
            CurrentODR = currentODR;
            if (d != Length)
            {
                Length = d;
                changeMade = true;
            }

            Multiplier = (float)(currentODR / 2) / Length;
            return changeMade;
        }
        public override object GetValue(double x)
        {
            double d = x * Multiplier;

            return d;
        }

        /// <summary>
        /// Produces two major ticks and a set of minor ticks. The majors are a power of ten picked
        /// by the rate's bracket, plus half the rate. The minors are multiples of a tenth of that
        /// power (1 to 9 for rates up to 100, otherwise 2 to 9). Rates above 1,000,000 match no
        /// bracket, leaving only the half-rate major and no minors.
        /// </summary>
        public override void GetTickValues(out IList<double> majorLabelValues, out IList<double> majorTickValues, out IList<double> minorTickValues)
        {
            majorTickValues = new List<double>();
            minorTickValues = new List<double>();

            List<double> majorTickValStep = new List<double>();
            double[] minorTickValStep = { };

            // Integer division, so the top major tick is half the rate rounded down.
            double step = CurrentODR / 2;
            if (CurrentODR <= 100)
            {
                majorTickValStep.Add(10);
                minorTickValStep = new double[]{
                     1, 2, 3, 4, 5, 6, 7, 8, 9
                };
            }
            else if (CurrentODR <= 1000)
            {
                majorTickValStep.Add(100);
                minorTickValStep = new double[]{
                    20, 30, 40, 50, 60, 70, 80, 90
                };
            }
            else if (CurrentODR <= 10000)
            {
                majorTickValStep.Add(1000);
                minorTickValStep = new double[]{
                    200, 300, 400, 500, 600, 700, 800, 900
                };
            }
            else if (CurrentODR <= 100000)
            {
                majorTickValStep.Add(10000);
                minorTickValStep = new double[]{
                    2000, 3000, 4000, 5000, 6000, 7000, 8000, 9000
                };
            }
            else if (CurrentODR <= 1000000)
            {
                majorTickValStep.Add(100000);
                minorTickValStep = new double[]{
                    20000, 30000, 40000, 50000, 60000, 70000, 80000, 90000
                };
            }

            majorTickValStep.Add(step);
            // Dividing by Multiplier inverts the label scaling. Example: ODR 800 with Length 510
            // gives Multiplier 400 / 510 ≈ 0.784, and the majors at 100 and 400 land at positions
            // 127.5 and 510.
            majorTickValues = majorTickValStep.Select(x => x / Multiplier).ToList();
            minorTickValues = minorTickValStep.Select(x => x / Multiplier).ToList();

            majorLabelValues = majorTickValues;
        }




        /// <summary>
        /// "{0:0}" rounds labels to whole numbers, so position 127.5 with Multiplier ≈ 0.784 is
        /// labelled 100.
        /// </summary>
        private static string _formatter(double d)
        {
            return String.Format("{0:0}", d * multiplier);
        }
    }


    /// <summary>
    /// Facade over the two custom x-axes: each member checks which one is currently in the plot
    /// model's Axes and forwards to it, trying the linear axis first.
    /// </summary>
    public class MyBottomAxis
    {
        MainViewModel DataModel = null;
        MyLinearXAxis LinearXAxis = null;
        MyLogarithmicXAxis LogarithmicXAxis = null;

        public MyBottomAxis(MainViewModel mainViewModel, MyLinearXAxis linearAxis, MyLogarithmicXAxis logAxis)
        {
            DataModel = mainViewModel;
            LinearXAxis = linearAxis;
            LogarithmicXAxis = logAxis;
        }

        public LineStyle MajorGridlineStyle
        {
            set
            {
                // When neither axis is in the plot, this and the other setters do nothing, and the
                // getters return a neutral default (None, Undefined, empty string, 0 or false).
                if (DataModel.PlotModel.Axes.Contains(LinearXAxis))
                {
                    LinearXAxis.MajorGridlineStyle = value;
                }
                else if (DataModel.PlotModel.Axes.Contains(LogarithmicXAxis))
                {
                    LogarithmicXAxis.MajorGridlineStyle = value;
                }
            }
            get
            {
                if (DataModel.PlotModel.Axes.Contains(LinearXAxis))
                {
                    return LinearXAxis.MajorGridlineStyle;
                }
                else if (DataModel.PlotModel.Axes.Contains(LogarithmicXAxis))
                {
                    return LogarithmicXAxis.MajorGridlineStyle;
                }
                else
                {
                    // should never get here
                    return LineStyle.None;
                }
            }
        }
        public LineStyle MinorGridlineStyle
        {
            set
            {
                if (DataModel.PlotModel.Axes.Contains(LinearXAxis))
                {
                    LinearXAxis.MinorGridlineStyle = value;
                }
                else if (DataModel.PlotModel.Axes.Contains(LogarithmicXAxis))
                {
                    LogarithmicXAxis.MinorGridlineStyle = value;
                }
            }
            get
            {
                if (DataModel.PlotModel.Axes.Contains(LinearXAxis))
                {
                    return LinearXAxis.MinorGridlineStyle;
                }
                else if (DataModel.PlotModel.Axes.Contains(LogarithmicXAxis))
                {
                    return LogarithmicXAxis.MinorGridlineStyle;
                }
                else
                {
                    // should never get here
                    return LineStyle.None;
                }
            }
        }
        public OxyColor TextColor
        {
            set
            {
                if (DataModel.PlotModel.Axes.Contains(LinearXAxis))
                {
                    LinearXAxis.TextColor = value;
                }
                else if (DataModel.PlotModel.Axes.Contains(LogarithmicXAxis))
                {
                    LogarithmicXAxis.TextColor = value;
                }
            }
            get
            {
                if (DataModel.PlotModel.Axes.Contains(LinearXAxis))
                {
                    return LinearXAxis.TextColor;
                }
                else if (DataModel.PlotModel.Axes.Contains(LogarithmicXAxis))
                {
                    return LogarithmicXAxis.TextColor;
                }
                else
                {
                    // should never get here
                    return OxyColors.Undefined;
                }
            }

        }
        public string Title
        {
            set
            {
                if (DataModel.PlotModel.Axes.Contains(LinearXAxis))
                {
                    LinearXAxis.Title = value;
                }
                else if (DataModel.PlotModel.Axes.Contains(LogarithmicXAxis))
                {
                    LogarithmicXAxis.Title = value;
                }
            }
            get
            {
                if (DataModel.PlotModel.Axes.Contains(LinearXAxis))
                {
                    return LinearXAxis.Title;
                }
                else if (DataModel.PlotModel.Axes.Contains(LogarithmicXAxis))
                {
                    return LogarithmicXAxis.Title;
                }
                else
                {
                    // should never get here
                    return "";
                }
            }
        }
        public double MajorTickSize
        {
            set
            {
                if (DataModel.PlotModel.Axes.Contains(LinearXAxis))
                {
                    LinearXAxis.MajorTickSize = value;
                }
                else if (DataModel.PlotModel.Axes.Contains(LogarithmicXAxis))
                {
                    LogarithmicXAxis.MajorTickSize = value;
                }
            }
            get
            {
                if (DataModel.PlotModel.Axes.Contains(LinearXAxis))
                {
                    return LinearXAxis.MajorTickSize;
                }
                else if (DataModel.PlotModel.Axes.Contains(LogarithmicXAxis))
                {
                    return LogarithmicXAxis.MajorTickSize;
                }
                else
                {
                    // should never get here
                    return 0;
                }
            }

        }
        public double MinorTickSize
        {
            set
            {
                if (DataModel.PlotModel.Axes.Contains(LinearXAxis))
                {
                    LinearXAxis.MinorTickSize = value;
                }
                else if (DataModel.PlotModel.Axes.Contains(LogarithmicXAxis))
                {
                    LogarithmicXAxis.MinorTickSize = value;
                }
            }
            get
            {
                if (DataModel.PlotModel.Axes.Contains(LinearXAxis))
                {
                    return LinearXAxis.MinorTickSize;
                }
                else if (DataModel.PlotModel.Axes.Contains(LogarithmicXAxis))
                {
                    return LogarithmicXAxis.MinorTickSize;
                }
                else
                {
                    // should never get here
                    return 0; ;
                }
            }
        }
        public double TitleFontWeight
        {
            set
            {
                if (DataModel.PlotModel.Axes.Contains(LinearXAxis))
                {
                    LinearXAxis.TitleFontWeight = value;
                }
                else if (DataModel.PlotModel.Axes.Contains(LogarithmicXAxis))
                {
                    LogarithmicXAxis.TitleFontWeight = value;
                }
            }
            get
            {
                if (DataModel.PlotModel.Axes.Contains(LinearXAxis))
                {
                    return LinearXAxis.TitleFontWeight;
                }
                else if (DataModel.PlotModel.Axes.Contains(LogarithmicXAxis))
                {
                    return LogarithmicXAxis.TitleFontWeight;
                }
                else
                {
                    // should never get here
                    return 0;
                }
            }
        }
        public bool IsAxisVisible
        {
            set
            {
                if (DataModel.PlotModel.Axes.Contains(LinearXAxis))
                {
                    LinearXAxis.IsAxisVisible = value;
                }
                else if (DataModel.PlotModel.Axes.Contains(LogarithmicXAxis))
                {
                    LogarithmicXAxis.IsAxisVisible = value;
                }
            }
            get
            {
                if (DataModel.PlotModel.Axes.Contains(LinearXAxis))
                {
                    return LinearXAxis.IsAxisVisible;
                }
                else if (DataModel.PlotModel.Axes.Contains(LogarithmicXAxis))
                {
                    return LogarithmicXAxis.IsAxisVisible;
                }
                else
                {
                    // should never get here
                    return false;
                }
            }
        }

        /// <summary>
        /// Only the axis currently in the plot is resized; the other keeps its old static Length
        /// and Multiplier until it is present during a later call. Returns false when neither axis
        /// is in the plot.
        /// </summary>
        public bool AdjustSize(int currentODR, int bufferSize, float ratio)
        {
            if (DataModel.PlotModel.Axes.Contains(LinearXAxis))
            {
                return LinearXAxis.AdjustSize(currentODR, bufferSize, ratio);
            }
            else if (DataModel.PlotModel.Axes.Contains(LogarithmicXAxis))
            {
                return LogarithmicXAxis.AdjustSize(currentODR, bufferSize, ratio);
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Resets any zoom or pan on the active axis only; the static Length and Multiplier are
        /// left as they are.
        /// </summary>
        public void Reset()
        {
            if (DataModel.PlotModel.Axes.Contains(LinearXAxis))
            {
                LinearXAxis.Reset();
            }
            else if (DataModel.PlotModel.Axes.Contains(LogarithmicXAxis))
            {
                LogarithmicXAxis.Reset();
            }
        }
    }

    public class BLEDevice
    {
        public string Name { get; set; }
        public string MAC { get; set; }
    }

    public class BoardConfigData
    {
        public string FileName { get; set; }
        public string JsonName { get; set; }
        public string FullFileName { get; set; }

        public bool Supported { get; set; }
    }

    /// <summary>
    /// Menu entry for choosing a sensor stream; entries nest through SubMenuItems, and invoking
    /// Command applies the entry's Stream to the shared MainViewModel.
    /// </summary>
    public class StreamMenuItemViewModel
    {
        public StreamMenuItemViewModel(MainViewModel model)
        {
            // One command per item, bound to Execute; the stored model is what Execute writes
            // into.
            _command = new CommandViewModel(new Action(this.Execute));
            _model = model;
        }
        public string Stream { get; set; }
        public string Header { get; set; }
        public bool Selected { get; set; }
        public bool Supported { get; set; }

        readonly ICommand _command;
        readonly MainViewModel _model;

        /// <summary>
        /// False both when SubMenuItems is null and when it is empty, so either case marks an entry
        /// with no submenu.
        /// </summary>
        public bool HasSubItems
        {
            get { return this.SubMenuItems != null && this.SubMenuItems.Count != 0; }
        }
        public ObservableCollection<StreamMenuItemViewModel> SubMenuItems { get; set; }

        public ICommand Command
        {
            get { return _command; }
        }

        private void Execute()
        {
            // Entries whose Stream is the empty string do nothing when invoked. Otherwise the
            // config is stored first, so the menu refresh that follows sees the new choice, and
            // then focus returns to the main window.
            if (Stream != "")
            {
                _model.SensorStreamConfig = Stream;
                _model.RefreshSensorStreamMenu();
                _model.myMainWindow.Focus();
            }
        }
    }





}
