/*
 * Backs a WPF view that plots two LiveCharts charts, one of speed and one of calculated duty
 * against input duty, and has text fields for input duty and max target RPM. User input from typed
 * text, the knob, the pole selection, a dragged chart point or arrow keys is turned into
 * register-scale values and passed to the shared PWMDataCalc instance through UpdateCalculations.
 * When that calculator raises OnFinishedCalculation, the handler moves onto the UI thread, stores
 * the parameter map, formats the readouts and rewrites every chart collection in place. Point
 * selection is shared state: DataClick records which point and chart were hit, the drag and
 * arrow-key commands edit that point, and mouse-up, leave or a key step commit it with
 * SetPointsRegisterValue. _parameterMap stays null until the first finished calculation, so any
 * path that reads it needs one to have completed first.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media.Animation;
using LiveCharts.Defaults;
using LiveCharts.Wpf;
using LiveCharts.Configurations;
using System.Windows.Media.Effects;
using EvKit.Motor;
using System.Windows.Controls.Primitives;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using System.Windows.Ink;
using PWMTabViews;
using LiveCharts;
using System.Management;

namespace EvKit.ViewModel
{
    /// <summary>
    /// Change notifications go through RaisePropertyChanged, and the class also listens to its own
    /// PropertyChanged event, so setting InputDuty or KnobValue can start a recalculation.
    /// </summary>
    public class PWMViewModel : ViewBase, INotifyPropertyChanged
    {
        public bool MouseMoveInvoking { get; private set; } = false;

        /// <summary>
        /// Non-null only while a point picked by DataClick can be dragged; mouse-up and a
        /// mouse-enter with the button released clear it.
        /// </summary>
        private ObservablePoint _currentPoint;
        private ObservablePoint _TrackingPoint;
        /// <summary>
        /// Position in the eight-point order 0YA, 0YB, POINT1 to POINT5, 100Y. It indexes both the
        /// chart point lists and the array built by GetAllPoints.
        /// </summary>
        private int _currentPointIndex;

        /// <summary>
        /// Holds all eight RPM-chart points for hit testing and arrow-key nudging; no series
        /// displays this list itself, the named subsets below are split out of it.
        /// </summary>
        private ChartValues<ObservablePoint> _rpmPoints = new ChartValues<ObservablePoint>();
        /// <summary>
        /// The series built in the constructor keep references to these collection instances, so
        /// they are rewritten in place rather than replaced.
        /// </summary>
        private ChartValues<PWMPoint> _rpmXYPoints = new ChartValues<PWMPoint>();
        private ChartValues<PWMPoint> _rpmYPoints = new ChartValues<PWMPoint>();
        private ChartValues<ObservablePoint> _rpmSweepUpPoints = new ChartValues<ObservablePoint>();
        private ChartValues<ObservablePoint> _rpmSweepDownPoints = new ChartValues<ObservablePoint>();
        private ChartValues<ObservablePoint> _rpmCurrentUpPoints = new ChartValues<ObservablePoint>();
        private ChartValues<ObservablePoint> _rpmCurrentDownPoints = new ChartValues<ObservablePoint>();

        /// <summary>
        /// Same roles as the RPM collections above, but for the calculated-duty chart.
        /// </summary>
        private ChartValues<ObservablePoint> _calcDutyPoints = new ChartValues<ObservablePoint>();
        private ChartValues<PWMPoint> _calcDutyXYPoints = new ChartValues<PWMPoint>();
        private ChartValues<PWMPoint> _calcDutyYPoints = new ChartValues<PWMPoint>();
        private ChartValues<ObservablePoint> _calcDutySweepUpPoints = new ChartValues<ObservablePoint>();
        private ChartValues<ObservablePoint> _calcDutySweepDownPoints = new ChartValues<ObservablePoint>();
        private ChartValues<ObservablePoint> _calcDutyCurrentUpPoints = new ChartValues<ObservablePoint>();
        private ChartValues<ObservablePoint> _calcDutyCurrentDownPoints = new ChartValues<ObservablePoint>();
        /// <summary>
        /// Set only by DataClick; while it is empty the KeyPress command does nothing.
        /// </summary>
        private string _TrackingChartName = "";
        private object _lockObject = new object();

        private string _pwmInputDuty;
        private string _targetDutyUp;
        private string _targetDutyDown;
        private string _targetSpeedUp;
        private string _targetSpeedDown;
        private string _targetFGFrequencyUp;
        private string _targetFGFrequencyDown;

        /// <summary>
        /// Last parameter map delivered by the calculator; null until the first
        /// OnFinishedCalculation.
        /// </summary>
        private Dictionary<MotorParameter, int> _parameterMap;
        private PWMDataCalc _pwmDataCalc;

        /// <summary>
        /// These eight colours are the ones the scatter mappers in the constructor use per point,
        /// so the brushes exposed below match the chart markers.
        /// </summary>
        private readonly Color _point0YAColor = (Color)ColorConverter.ConvertFromString("#FF0000");
        private readonly Color _point0YBColor = (Color)ColorConverter.ConvertFromString("#0000FF");
        private readonly Color _point1Color = (Color)ColorConverter.ConvertFromString("#00B050");
        private readonly Color _point2Color = (Color)ColorConverter.ConvertFromString("#7030A0");
        private readonly Color _point3Color = (Color)ColorConverter.ConvertFromString("#F93DEC");
        private readonly Color _point4Color = (Color)ColorConverter.ConvertFromString("#16C1D8");
        private readonly Color _point5Color = (Color)ColorConverter.ConvertFromString("#BF9000");
        private readonly Color _point100YColor = (Color)ColorConverter.ConvertFromString("#ED7D31");
        /// <summary>
        /// Each read returns a new brush built from the fixed colour.
        /// </summary>
        public Brush Point0YAColor => new SolidColorBrush(_point0YAColor);
        public Brush Point0YBColor => new SolidColorBrush(_point0YBColor);
        public Brush Point1Color => new SolidColorBrush(_point1Color);
        public Brush Point2Color => new SolidColorBrush(_point2Color);
        public Brush Point3Color => new SolidColorBrush(_point3Color);
        public Brush Point4Color => new SolidColorBrush(_point4Color);
        public Brush Point5Color => new SolidColorBrush(_point5Color);
        public Brush Point100YColor => new SolidColorBrush(_point100YColor);

        /// <summary>
        /// Line and marker colours for the sweep lines and the current up/down markers on both
        /// charts.
        /// </summary>
        private readonly Color _sweepUpColor = Color.FromRgb(0x5B, 0x9B, 0xD5);
        private readonly Color _sweepDnColor = Color.FromRgb(0xFF, 0x99, 0x00);
        private readonly Color _currentUpColor = Color.FromRgb(0x33, 0x99, 0xFF);
        private readonly Color _currentDnColor = Color.FromRgb(0xFF, 0x63, 0x47);
        public Brush SweepUpColor => new SolidColorBrush(_sweepUpColor);
        public Brush SweepDnColor => new SolidColorBrush(_sweepDnColor);
        public Brush CurrentUpColor => new SolidColorBrush(_currentUpColor);
        public Brush CurrentDnColor => new SolidColorBrush(_currentDnColor);

        private int _inputDuty;
        public int InputDuty
        {
            get { return _inputDuty; }
            set { _inputDuty = value; RaisePropertyChanged(() => InputDuty); }
        }

        /// <summary>
        /// Kept in step with InputDuty both ways: the PropertyChanged handler copies a new knob
        /// value into InputDuty, and a finished calculation copies InputDuty back here.
        /// </summary>
        private int _knobValue;
        public int KnobValue
        {
            get { return _knobValue; }
            set { _knobValue = value; RaisePropertyChanged(() => KnobValue); }
        }
        
        /// <summary>
        /// Series order is fixed by the constructor: 0 sweep up, 1 sweep down, 2 the 0YA/0YB/100Y
        /// scatter, 3 the POINT1–5 scatter, 4 current up, 5 current down. The mouse commands rely
        /// on index 2.
        /// </summary>
        public SeriesCollection SeriesCollectionRPM { get; set; }

        public SeriesCollection SeriesCollectionCalcDuty { get; set; }


        /// <summary>
        /// Pole counts offered to the view; the selected one scales the RPM to BASE_RPM conversion.
        /// </summary>
        public int[] MotorPoleSelection => new int[] { 2, 4, 6, 8, 16 };

        private int _selectedMotorPole;
        public int SelectedMotorPole
        {
            get { return _selectedMotorPole; }
            // Pushes the pole count to the calculator and then runs CalculateBaseRPM, which reads
            // _parameterMap, so this setter needs a finished calculation to have run first.
            set { _selectedMotorPole = value; _pwmDataCalc.SelectedMotorPole = _selectedMotorPole; CalculateBaseRPM(); RaisePropertyChanged(() => SelectedMotorPole); }
        }

        private int _maxTargetRPM;
        /// <summary>
        /// Holds what the user types; it is only turned into a base RPM register value when the
        /// text box loses focus or Enter is pressed, and each finished calculation overwrites it
        /// with the value derived back from BASE_RPM.
        /// </summary>
        public int MaxTargetRPM
        {
            get { return _maxTargetRPM; }
            set { _maxTargetRPM = value; RaisePropertyChanged(() => MaxTargetRPM); }
        }

        private int _baseRPMValue;
        public int BaseRPMValue
        {
            get { return _baseRPMValue; }
            set { _baseRPMValue = value; RaisePropertyChanged(() => BaseRPMValue); }
        }

        /// <summary>
        /// Upper RPM limit of the chart, copied from the calculator after each calculation.
        /// </summary>
        private double _maxTargetChartRPM;
        public double MaxTargetChartRPM
        {
            get { return _maxTargetChartRPM; }
            set { _maxTargetChartRPM = value; RaisePropertyChanged(() => MaxTargetChartRPM); }
        }

        /// <summary>
        /// Raw text of the duty box; it is parsed only on focus loss or Enter, and each finished
        /// calculation rewrites it as a three-decimal value.
        /// </summary>
        public string PWMInputDuty
        {
            get { return _pwmInputDuty; }
            set { _pwmInputDuty = value; RaisePropertyChanged(() => PWMInputDuty); }
        }
        public string TargetDutyUp
        {
            get { return _targetDutyUp; }
            set { _targetDutyUp = value; RaisePropertyChanged(() => TargetDutyUp); }
        }
        public string TargetDutyDown
        {
            get { return _targetDutyDown; }
            set { _targetDutyDown = value; RaisePropertyChanged(() => TargetDutyDown); }
        }
        public string TargetSpeedUp
        {
            get { return _targetSpeedUp; }
            set { _targetSpeedUp = value; RaisePropertyChanged(() => TargetSpeedUp); }
        }
        public string TargetSpeedDown
        {
            get { return _targetSpeedDown; }
            set { _targetSpeedDown = value; RaisePropertyChanged(() => TargetSpeedDown); }
        }
        public string TargetFGFrequencyUp
        {
            get { return _targetFGFrequencyUp; }
            set { _targetFGFrequencyUp = value; RaisePropertyChanged(() => TargetFGFrequencyUp); }
        }
        public string TargetFGFrequencyDown
        {
            get { return _targetFGFrequencyDown; }
            set { _targetFGFrequencyDown = value; RaisePropertyChanged(() => TargetFGFrequencyDown); }
        }

        private ICommand _lostFocusCommand;
        public ICommand LostFocusCommand
        {
            get
            {
                // Created on first read and reused afterwards; the same lazy pattern is used by
                // every command below.
                return _lostFocusCommand
                    ?? (_lostFocusCommand = new RelayCommand<RoutedEventArgs>((e) =>
                    {
                        if (e.OriginalSource is TextBox)
                        {
                            TextBox textBox = (TextBox)e.OriginalSource;
                            if (textBox.Name == "PWMInputDutyTextbox")
                            {
                                // Text that does not parse as a number is ignored and InputDuty
                                // keeps its old value.
                                if (!double.TryParse(PWMInputDuty, out double _typedDuty)) return;
                                // Converts a typed percentage to the 0–1024 duty scale, for
                                // example 50.5 gives 517.12, rounded to 517.
                                int _inputDuty = (int)Math.Round(_typedDuty * 10.24, 0);
                                // Out-of-range input is clamped rather than rejected: 120 gives
                                // 1229 and becomes 1024, and -3 becomes 0.
                                if (_inputDuty > 1024) _inputDuty = 1024;
                                else if (_inputDuty < 0) _inputDuty = 0;
                                InputDuty = _inputDuty;
                            }
                            else if (textBox.Name == "MaxTargetRPMTextbox")
                            {
                                CalculateBaseRPM();
                            }
                        }
                    }));
            }
        }


        private ICommand _keyDownCommand;
        /// <summary>
        /// Filters keys for the duty box and applies a new value on Enter; on the max RPM box only
        /// Enter matters.
        /// </summary>
        public ICommand KeyDownCommand
        {
            get
            {
                return _keyDownCommand
                    ?? (_keyDownCommand = new RelayCommand<KeyEventArgs>((e) =>
                    {
                        if (e.OriginalSource is TextBox)
                        {
                            TextBox textBox = (TextBox)e.OriginalSource;
                            if (textBox.Name == "PWMInputDutyTextbox")
                            {
                                // Enter does the same parse, scale and clamp as focus loss, for
                                // example 25 becomes 256.
                                if (e.Key == Key.Return)
                                {
                                    if (!double.TryParse(PWMInputDuty, out double _typedDuty)) return;
                                    int _inputDuty = (int)Math.Round(_typedDuty * 10.24, 0);
                                    if (_inputDuty > 1024) _inputDuty = 1024;
                                    else if (_inputDuty < 0) _inputDuty = 0;
                                    InputDuty = _inputDuty;
                                }
                                else if (e.Key >= Key.D0 && e.Key <= Key.D9 ||
                                    e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9 ||
                                    e.Key == Key.OemPeriod ||
                                    e.Key == Key.Decimal)
                                {
                                    // A second decimal point is refused by marking the key handled
                                    // when the text already contains one.
                                    if ((e.Key == Key.OemPeriod || e.Key == Key.Decimal) && PWMInputDuty.Contains('.')) e.Handled = true;
                                }
                                else
                                {
                                    // Every other key, including Backspace, Delete and the arrow
                                    // keys, is marked handled here.
                                    e.Handled = true;
                                }
                            }
                            else if (textBox.Name == "MaxTargetRPMTextbox")
                            {
                                // Enter on the max RPM box recomputes the base RPM value, as focus
                                // loss does.
                                if (e.Key == Key.Return)
                                {
                                    CalculateBaseRPM();
                                }
                            }
                        }
                    }));
            }
        }
        

        public PWMViewModel()
        {
            // The Fill callback receives the point's index within its series, so the POINT1–5
            // series must be filled in that order for each point to get its own colour; a sixth
            // point would be drawn black.
            CartesianMapper<ObservablePoint> xyMapper = Mappers.Xy<ObservablePoint>()
                    .X(op => op.X)
                    .Y(op => op.Y)
                    .Fill((op, i) =>
                    {
                        switch (i)
                        {
                            case 0:
                                return new SolidColorBrush(_point1Color);
                            case 1:
                                return new SolidColorBrush(_point2Color);
                            case 2:
                                return new SolidColorBrush(_point3Color);
                            case 3:
                                return new SolidColorBrush(_point4Color);
                            case 4:
                                return new SolidColorBrush(_point5Color);
                            default:
                                return Brushes.Black;
                        }
                    });

            // Index 0 is 0YA, 1 is 0YB and 2 is 100Y, matching the order in which the
            // finished-calculation handler fills the Y scatter series.
            CartesianMapper<ObservablePoint> yMapper = Mappers.Xy<ObservablePoint>()
                    .X(op => op.X)
                    .Y(op => op.Y)
                    .Fill((op, i) =>
                    {
                        switch (i)
                        {
                            case 0:
                                return new SolidColorBrush(_point0YAColor);
                            case 1:
                                return new SolidColorBrush(_point0YBColor);
                            case 2:
                                return new SolidColorBrush(_point100YColor);
                            default:
                                return Brushes.Black;
                        }
                    });

            // Both charts use the same two mappers, so a point name keeps its colour on either
            // chart.
            ScatterSeries rpmXYScatter = new ScatterSeries()
            {
                Configuration = xyMapper,
                Values = _rpmXYPoints,
                PointGeometry = DefaultGeometries.Circle
            };

            ScatterSeries rpmYScatter = new ScatterSeries()
            {
                Configuration = yMapper,
                Values = _rpmYPoints,
                PointGeometry = DefaultGeometries.Square
            };

            // Current up and down markers use fixed fills and different shapes instead of a
            // mapper, because each of these series holds a single point.
            ScatterSeries rpmCurrentUpScatter = new ScatterSeries()
            {
                Fill = new SolidColorBrush(_currentUpColor),
                Values = _rpmCurrentUpPoints,
                PointGeometry = DefaultGeometries.Triangle
            };

            ScatterSeries rpmCurrentDownScatter = new ScatterSeries()
            {
                Fill = new SolidColorBrush(_currentDnColor),
                Values = _rpmCurrentDownPoints,
                PointGeometry = DefaultGeometries.Diamond
            };

            ScatterSeries calcDutyXYScatter = new ScatterSeries()
            {
                Configuration = xyMapper,
                Values = _calcDutyXYPoints,
                PointGeometry = DefaultGeometries.Circle
            };

            ScatterSeries calcDutyYScatter = new ScatterSeries()
            {
                Configuration = yMapper,
                Values = _calcDutyYPoints,
                PointGeometry = DefaultGeometries.Square
            };

            ScatterSeries calcDutyCurrentUpScatter = new ScatterSeries()
            {
                Fill = new SolidColorBrush(_currentUpColor),
                Values = _calcDutyCurrentUpPoints,
                PointGeometry = DefaultGeometries.Triangle
            };

            ScatterSeries calcDutyCurrentDownScatter = new ScatterSeries()
            {
                Fill = new SolidColorBrush(_currentDnColor),
                Values = _calcDutyCurrentDownPoints,
                PointGeometry = DefaultGeometries.Diamond
            };

            // Series order matters: the mouse commands read Series[2] of the clicked chart, which
            // is the 0YA/0YB/100Y scatter here and on the calc-duty chart.
            SeriesCollectionRPM = new SeriesCollection
            {
                new LineSeries
                {
                    Values = _rpmSweepUpPoints, 
                    Stroke = new SolidColorBrush(_sweepUpColor), 
                    Fill = Brushes.Transparent,
                    LineSmoothness = 0,
                    PointGeometry = Geometry.Empty
                },
                new LineSeries
                {
                    Values = _rpmSweepDownPoints, 
                    Stroke = new SolidColorBrush(_sweepDnColor), 
                    Fill = Brushes.Transparent,
                    LineSmoothness = 0,
                    PointGeometry = Geometry.Empty
                },
                rpmYScatter,
                rpmXYScatter,
                rpmCurrentUpScatter,
                rpmCurrentDownScatter

            };

            SeriesCollectionCalcDuty = new SeriesCollection
            {
                new LineSeries
                {
                    Values = _calcDutySweepUpPoints,
                    Stroke = new SolidColorBrush(_sweepUpColor),
                    Fill = Brushes.Transparent,
                    LineSmoothness = 0,
                    PointGeometry = Geometry.Empty
                },
                new LineSeries
                {
                    Values = _calcDutySweepDownPoints,
                    Stroke = new SolidColorBrush(_sweepDnColor),
                    Fill = Brushes.Transparent,
                    LineSmoothness = 0,
                    PointGeometry = Geometry.Empty
                },
                calcDutyYScatter,
                calcDutyXYScatter ,
                calcDutyCurrentUpScatter ,
                calcDutyCurrentDownScatter 
            };

            // The view model talks to the single shared calculator; results come back only through
            // OnFinishedCalculation, not from the UpdateCalculations call.
            _pwmDataCalc = PWMDataCalc.Instance;
            _pwmDataCalc.OnFinishedCalculation += PWMDataCalc_OnFinishedCalculation;
            // Subscribing to its own notifications lets InputDuty and KnobValue changes start
            // recalculations without extra code in their setters.
            PropertyChanged += PWMViewModel_PropertyChanged;

            // Assigned through the field rather than SelectedMotorPole, because that setter calls
            // CalculateBaseRPM, which would read _parameterMap while it is still null.
            _selectedMotorPole = 4; 
            _pwmDataCalc.SelectedMotorPole = 4;
            _inputDuty = 0;
        }

        /// <summary>
        /// Reacts to this class's own property changes and links the knob to the input duty.
        /// </summary>
        private void PWMViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {            
            // Every InputDuty change recalculates with the last BASE_RPM value received from the
            // calculator.
            if (e.PropertyName == "InputDuty") _pwmDataCalc.UpdateCalculations(_baseRPMValue);
            else if (e.PropertyName == "KnobValue")
            {
                // The inequality check stops a loop: the finished-calculation handler sets
                // KnobValue to InputDuty, which reaches this line with equal values and does
                // nothing.
                if (InputDuty != KnobValue) InputDuty = KnobValue;
            }
        }

        /// <summary>
        /// Turns the typed max target RPM into a BASE_RPM register value, clamps it to the
        /// MIN_DUTY..MAX_DUTY parameters, recalculates with it and commits the points.
        /// </summary>
        private void CalculateBaseRPM()
        {
            // For example 3000 rpm with 4 poles gives 12000 / 256 - 1 = 45.875; 2560 rpm with 4
            // poles gives exactly 39.
            double base_rpm_value = (double)_maxTargetRPM * _selectedMotorPole / 256 - 1;

            // Needs _parameterMap from a finished calculation, and both keys must be present in
            // it.
            int DutyMin = _parameterMap[MotorParameter.MIN_DUTY];
            int DutyMax = _parameterMap[MotorParameter.MAX_DUTY];


            // Rounding is needed only when the product is not a multiple of 256: 12000 % 256 is
            // 224, so 45.875 becomes 46, while 10240 % 256 is 0 and 39 is already whole.
            if (_maxTargetRPM * _selectedMotorPole % 256 != 0) base_rpm_value = Math.Round(base_rpm_value, 0);

            // The result is clamped into the MIN_DUTY..MAX_DUTY parameter range before use.
            if (base_rpm_value < DutyMin) base_rpm_value = DutyMin;
            else if (base_rpm_value > DutyMax) base_rpm_value = DutyMax;

            // The cast truncates, but the rounding above has already made the value whole unless
            // the clamp supplied it.
            _pwmDataCalc.UpdateCalculations((int)base_rpm_value);
            _pwmDataCalc.SetPointsRegisterValue();
        }

        /// <summary>
        /// Runs each time the calculator finishes; it is the only place that refreshes the
        /// readouts, the chart collections and _parameterMap.
        /// </summary>
        private void PWMDataCalc_OnFinishedCalculation(Dictionary<MotorParameter, int> parameterMap)
        {
            // Invoke runs the update synchronously on the UI thread, so the bound chart
            // collections and properties are changed on the dispatcher thread, and the thread that
            // raised the event waits until it is done.
            Application.Current.Dispatcher.Invoke(() =>
            {
                /* PWM_PoleSel and FG_PoleSel are absent from this collection because they are set from other classes,
                    All others come from the collection once "PWMDataCalc.Calculate" is finished,
                    and this event is fired */

                _parameterMap = parameterMap;

                // Moves the knob to the value just calculated; the handler for KnobValue then sees
                // equal values and stops.
                if (KnobValue != _inputDuty) KnobValue = _inputDuty;

                // Result indexes: 0 input duty, 1 and 2 target duty up/down, 3 and 4 target speed
                // up/down, 5 and 6 FG frequency up/down.
                double[] calculatedParameterValues = _pwmDataCalc.CalculatePWMParameterValues(_inputDuty);

                // The text box is written only when the formatted text differs, so an unchanged
                // value raises no PropertyChanged.
                if (PWMInputDuty != string.Format("{0:0.000}", calculatedParameterValues[0]))
                    PWMInputDuty = string.Format("{0:0.000}", calculatedParameterValues[0]);
                // The remaining readouts are always rewritten, with their units added to the text.
                TargetDutyUp = string.Format("{0:0.000} %", calculatedParameterValues[1]);
                TargetDutyDown = string.Format("{0:0.000} %", calculatedParameterValues[2]);
                TargetSpeedUp = string.Format("{0:0.000} rpm", calculatedParameterValues[3]);
                TargetSpeedDown = string.Format("{0:0.000} rpm", calculatedParameterValues[4]);
                TargetFGFrequencyUp = string.Format("{0:0.000} Hz", calculatedParameterValues[5]);
                TargetFGFrequencyDown = string.Format("{0:0.000} Hz", calculatedParameterValues[6]);

                // set current points ---------------------->>>
                Point[] currentXYPointsArray = _pwmDataCalc.SetCurrentUpDownPoints(_inputDuty);
                // Indexes 0 and 1 of the calculator's array belong to the RPM chart, and 2 and 3
                // to the calc-duty chart.
                PWMPoint[] currentXYPoints = new PWMPoint[]
                {
                    new PWMPoint() { Name = "RPM Current Up", X = currentXYPointsArray[0].X, Y = currentXYPointsArray[0].Y },
                    new PWMPoint() { Name = "RPM Current Down", X = currentXYPointsArray[1].X, Y = currentXYPointsArray[1].Y },
                    new PWMPoint() { Name = "Calc Current Up", X = currentXYPointsArray[2].X, Y = currentXYPointsArray[2].Y },
                    new PWMPoint() { Name = "Calc Current Down", X = currentXYPointsArray[3].X, Y = currentXYPointsArray[3].Y }
                };

                // set RPM point 0s ---------------------->>>
                ChartValues<ObservablePoint> RPM_RegPointCopy = 
                    new ChartValues<ObservablePoint> (_pwmDataCalc.TRS_RegPoint.Select(p => new ObservablePoint(p.X, p.Y)));

                // When PWM_POLE_SEL is 1 the register points are reversed before being named by
                // position, so the names below follow the order after any reversal.
                if (_parameterMap[MotorParameter.PWM_POLE_SEL] == 1)
                    RPM_RegPointCopy = new ChartValues<ObservablePoint>(RPM_RegPointCopy.Reverse());

                // From here on at least eight points are needed: positions 0, 1 and 7 become 0YA,
                // 0YB and 100Y, and positions 2 to 6 become POINT1 to POINT5.
                OverWriteChartValues(ref _rpmPoints, RPM_RegPointCopy);

                // This order must match the yMapper colour indexes in the constructor.
                PWMPoint[] RPMYPoints = new PWMPoint[]{
                    new PWMPoint() { Name = "POINT0YA", X = _rpmPoints[0].X, Y = _rpmPoints[0].Y },
                    new PWMPoint() { Name = "POINT0YB", X = _rpmPoints[1].X, Y = _rpmPoints[1].Y },
                    new PWMPoint() { Name = "POINT100Y", X = _rpmPoints[7].X, Y = _rpmPoints[7].Y }
                };
                // Each marker's description comes from the calculator, using the point's
                // coordinates and name.
                foreach (PWMPoint p in RPMYPoints) { p.Description = PWMDataCalc.Instance.GetDescription(new Point(p.X, p.Y), p.Name); }
                OverWriteChartValues(ref _rpmYPoints, new ChartValues<PWMPoint>(RPMYPoints));

                // set RPM xy points ---------------------->>>
                PWMPoint[] RPMXYPoints = new PWMPoint[]{
                    new PWMPoint() { Name = "POINT1", X = _rpmPoints[2].X, Y = _rpmPoints[2].Y },
                    new PWMPoint() { Name = "POINT2", X = _rpmPoints[3].X, Y = _rpmPoints[3].Y },
                    new PWMPoint() { Name = "POINT3", X = _rpmPoints[4].X, Y = _rpmPoints[4].Y },
                    new PWMPoint() { Name = "POINT4", X = _rpmPoints[5].X, Y = _rpmPoints[5].Y },
                    new PWMPoint() { Name = "POINT5", X = _rpmPoints[6].X, Y = _rpmPoints[6].Y }
                };
                foreach (PWMPoint p in RPMXYPoints) { p.Description = PWMDataCalc.Instance.GetDescription(new Point(p.X, p.Y), p.Name); }
                // POINT1–5 go to the circle series in mapper order, so each keeps its colour.
                OverWriteChartValues(ref _rpmXYPoints, new ChartValues<PWMPoint>(RPMXYPoints));

                // set sweeps ---------------------->>>
                OverWriteChartValues(ref _rpmSweepUpPoints, 
                    new ChartValues<ObservablePoint>(_pwmDataCalc.TRS_SweepUp.Select(p => new ObservablePoint(p.X, p.Y))));
                // The sweep lines are rebuilt from the calculator's up and down sweep lists each
                // time.
                OverWriteChartValues(ref _rpmSweepDownPoints, 
                    new ChartValues<ObservablePoint>(_pwmDataCalc.TRS_SweepDown.Select(p => new ObservablePoint(p.X, p.Y))));

                // set curent points ---------------------->>>
                OverWriteChartValues(ref _rpmCurrentUpPoints, new ChartValues<ObservablePoint> {(ObservablePoint)currentXYPoints[0]});
                OverWriteChartValues(ref _rpmCurrentDownPoints, new ChartValues<ObservablePoint> {(ObservablePoint)currentXYPoints[1]});


                // set CalcDuty Points ---------------------->>>
                ChartValues<ObservablePoint> CalcDutyPointsCopy = 
                    new ChartValues<ObservablePoint>(_pwmDataCalc.CD_RegPoint.Select(p => new ObservablePoint(p.X, p.Y)));

                // The calc-duty register points get the same reversal rule as the RPM points.
                if (_parameterMap[MotorParameter.PWM_POLE_SEL] == 1)
                    CalcDutyPointsCopy = new ChartValues<ObservablePoint>(CalcDutyPointsCopy.Reverse());

                OverWriteChartValues(ref _calcDutyPoints, CalcDutyPointsCopy);

                PWMPoint[] CalcY = new PWMPoint[]
                {
                    new PWMPoint() { Name = "POINT0YA", X = _calcDutyPoints[0].X, Y = _calcDutyPoints[0].Y },
                    new PWMPoint() { Name = "POINT0YB", X = _calcDutyPoints[1].X, Y = _calcDutyPoints[1].Y },
                    new PWMPoint() { Name = "POINT100Y", X = _calcDutyPoints[7].X, Y = _calcDutyPoints[7].Y }
                };

                // These descriptions are built from the coordinates of the RPM point at the same
                // position, not from the calc-duty point's own coordinates.
                for (int i = 0; i < CalcY.Count(); i ++ ) CalcY[i].Description = PWMDataCalc.Instance.GetDescription(new Point(RPMYPoints[i].X, RPMYPoints[i].Y), CalcY[i].Name);
                OverWriteChartValues(ref _calcDutyYPoints, new ChartValues<PWMPoint>(CalcY));

                PWMPoint[] CalcXY = new PWMPoint[]
                {
                    new PWMPoint() { Name = "POINT1", X = _calcDutyPoints[2].X, Y = _calcDutyPoints[2].Y },
                    new PWMPoint() { Name = "POINT2", X = _calcDutyPoints[3].X, Y = _calcDutyPoints[3].Y },
                    new PWMPoint() { Name = "POINT3", X = _calcDutyPoints[4].X, Y = _calcDutyPoints[4].Y },
                    new PWMPoint() { Name = "POINT4", X = _calcDutyPoints[5].X, Y = _calcDutyPoints[5].Y },
                    new PWMPoint() { Name = "POINT5", X = _calcDutyPoints[6].X, Y = _calcDutyPoints[6].Y },
                };

                for (int i = 0; i < CalcXY.Count(); i++) CalcXY[i].Description = PWMDataCalc.Instance.GetDescription(new Point(RPMXYPoints[i].X, RPMXYPoints[i].Y), CalcXY[i].Name);
                OverWriteChartValues(ref _calcDutyXYPoints, new ChartValues<PWMPoint>(CalcXY));


                // set Calc Sweeps ---------------------->>>
                OverWriteChartValues(ref _calcDutySweepUpPoints, 
                    new ChartValues<ObservablePoint>(_pwmDataCalc.CD_CalcSweepUp.Select(p => new ObservablePoint(p.X, p.Y))));
                OverWriteChartValues(ref _calcDutySweepDownPoints,
                    new ChartValues<ObservablePoint>(_pwmDataCalc.CD_CalcSweepDown.Select(p => new ObservablePoint(p.X, p.Y))));

                // set Calc Duty Current Points ---------------------->>>
                OverWriteChartValues(ref _calcDutyCurrentUpPoints, new ChartValues<ObservablePoint> { (ObservablePoint)currentXYPoints[2] });
                OverWriteChartValues(ref _calcDutyCurrentDownPoints, new ChartValues<ObservablePoint> { (ObservablePoint)currentXYPoints[3] });

                // update controls ---------------------->>>
                MaxTargetChartRPM = _pwmDataCalc.RPMChartMax;
                // Derives the displayed max RPM back from the register: BASE_RPM 46 with 4 poles
                // gives 47 * 256 / 4 = 3008. Integer division truncates, so a typed 3000 comes
                // back as 3008.
                MaxTargetRPM = (_parameterMap[MotorParameter.BASE_RPM] + 1) * 256 / _selectedMotorPole;
                BaseRPMValue = _parameterMap[MotorParameter.BASE_RPM];
            });
        }

        /// <summary>
        /// Rewrites the bound collection in place so the series created in the constructor keep
        /// showing it; because it is cleared first, every new point is appended in order.
        /// </summary>
        private void OverWriteChartValues(ref ChartValues<ObservablePoint> chartPoints, 
            ChartValues<ObservablePoint> newPoints)
        {
            chartPoints.Clear();
            for (int i = 0; i < newPoints.Count; i++)
            {
                if (chartPoints.Count < i + 1) chartPoints.Add(newPoints[i]);
                else if (chartPoints[i] != newPoints[i]) chartPoints[i] = newPoints[i];
            }
        }

        /// <summary>
        /// PWMPoint version of the rewrite above, with the same clear-then-append behaviour.
        /// </summary>
        private void OverWriteChartValues(ref ChartValues<PWMPoint> chartPoints, 
            ChartValues<PWMPoint> newPoints)
        {
            chartPoints.Clear();
            for (int i = 0; i < newPoints.Count; i++)
            {
                if (chartPoints.Count < i + 1) chartPoints.Add(newPoints[i]);
                else if ((object)chartPoints[i] != (object)newPoints[i]) chartPoints[i] = newPoints[i];
            }
        }

        /// <summary>
        /// Builds the eight register-space points from the current parameter map, in the order 0YA,
        /// 0YB, POINT1 to POINT5, 100Y, which _currentPointIndex indexes.
        /// </summary>
        private Point[] GetAllPoints()
        {

            Point Point0YA; 
            Point Point0YB;
            // With PWM_TABLE_SELECT equal to 1, the 0YA and 0YB duties lie on the X axis at Y 0;
            // otherwise they lie on the Y axis at X 0.
            if (_parameterMap[MotorParameter.PWM_TABLE_SELECT] == 1)
            {
                Point0YA = new Point(_parameterMap[MotorParameter.POINT_0YA_DUTY], 0);
                Point0YB = new Point(_parameterMap[MotorParameter.POINT_0YB_DUTY], 0);
            }
            else
            {
                Point0YA = new Point(0, _parameterMap[MotorParameter.POINT_0YA_DUTY]);
                Point0YB = new Point(0, _parameterMap[MotorParameter.POINT_0YB_DUTY]);
            }

            // POINT100Y is always placed at X 0, whatever the table selection.
            Point[] allPoints = new Point[] {
                Point0YA, Point0YB,
                new Point(_parameterMap[MotorParameter.POINT_1X_DUTY], _parameterMap[MotorParameter.POINT_1Y_DUTY]),
                new Point(_parameterMap[MotorParameter.POINT_2X_DUTY], _parameterMap[MotorParameter.POINT_2Y_DUTY]),
                new Point(_parameterMap[MotorParameter.POINT_3X_DUTY], _parameterMap[MotorParameter.POINT_3Y_DUTY]),
                new Point(_parameterMap[MotorParameter.POINT_4X_DUTY], _parameterMap[MotorParameter.POINT_4Y_DUTY]),
                new Point(_parameterMap[MotorParameter.POINT_5X_DUTY], _parameterMap[MotorParameter.POINT_5Y_DUTY]),
                new Point(0, _parameterMap[MotorParameter.POINT_100Y_DUTY])
            };
            return allPoints;
        }

        /// <summary>
        /// Converts a chart position into register units for the point being dragged: X and the
        /// calc-duty Y use the 0–1024 duty scale, and RPM Y is divided by the base RPM value.
        /// </summary>
        private Point ValidateRegPoint(Point chartValuePosition, string chartName)
        {
            double X;
            double chartValuePositionX = chartValuePosition.X;

            // With a negative pole selection the X axis is mirrored, for example a chart max of
            // 100 turns 30 into 70.
            if (_pwmDataCalc.PoleSelectIsNegative) 
                chartValuePositionX = _pwmDataCalc.InputDutyChartMax - chartValuePositionX;
            
            // X is clamped to the input duty chart range and then scaled, for example 70 gives
            // 716.8; the result is not rounded here.
            if (chartValuePositionX < _pwmDataCalc.InputDutyChartMin) 
                X = _pwmDataCalc.InputDutyChartMin * 10.24;
            else if (chartValuePositionX > _pwmDataCalc.InputDutyChartMax) 
                X = _pwmDataCalc.InputDutyChartMax * 10.24;
            else
                X = chartValuePositionX * 10.24;

            double Y = 0;
            // Inside the RPM chart range Y becomes a count of base RPM steps; outside it, the
            // chart limit itself is returned.
            if (chartName == "cartesianChartRPM")
            {
                if (chartValuePosition.Y < _pwmDataCalc.RPMChartMin)
                    Y = _pwmDataCalc.RPMChartMin;
                else if (chartValuePosition.Y > _pwmDataCalc.RPMChartMax) 
                    Y = _pwmDataCalc.RPMChartMax;
                else 
                    Y = (double)chartValuePosition.Y / _pwmDataCalc.BASE_RPM_VALUE;
            }
            else if (chartName == "cartesianChartCalcDuty")
            {
                // The calc-duty Y is clamped to its chart range and scaled by 10.24, like X.
                if (chartValuePosition.Y < _pwmDataCalc.CalcDutyChartMin)
                    Y = _pwmDataCalc.CalcDutyChartMin * 10.24;
                else if (chartValuePosition.Y > _pwmDataCalc.CalcDutyChartMax) 
                    Y = _pwmDataCalc.CalcDutyChartMax * 10.24;
                else 
                    Y = chartValuePosition.Y * 10.24;
            }
            else throw new Exception("chart name incorrect");

            // Any chart name other than the two handled ones throws before this return.
            return new Point(X, Y);
        }

        private ICommand _mouseMoveCommand;
        /// <summary>
        /// Drags the point picked by DataClick while the left button is held; each move
        /// recalculates but writes no registers, and the commit happens on button-up or leave.
        /// </summary>
        public ICommand MouseMoveCommand
        {
            get
            {
                return _mouseMoveCommand
                    ?? (_mouseMoveCommand = new RelayCommand<RoutedEventArgs>((e) =>
                    {
                        if (e is MouseEventArgs mouseEventArgs)
                        {
                            // With no button held the event is marked unhandled and nothing is
                            // changed.
                            if (mouseEventArgs.LeftButton == MouseButtonState.Released)
                            {
                                e.Handled = false;
                                return;
                            }

                            // A move without a prior hit on a point does nothing.
                            if (_currentPoint != null)
                            {
                                CartesianChart chart = (CartesianChart)e.Source;
                                // The position is taken relative to Series[2], the same element
                                // DataClick uses, and converted with the first X and Y axes.
                                var holder = chart.Series[2] as ScatterSeries;
                                Point position = mouseEventArgs.GetPosition(holder);
                                Point chartValuePosition = chart.ConvertToChartValues(position, 0, 0);

                                Point[] allPoints = GetAllPoints();
                                // On the RPM chart Y is capped at the chart maximum before
                                // validation, which clamps again.
                                if (chart.Name == "cartesianChartRPM") if (chartValuePosition.Y > _pwmDataCalc.RPMChartMax) chartValuePosition.Y = _pwmDataCalc.RPMChartMax;
                                // Only the dragged point changes; the other seven come fresh from
                                // the parameter map.
                                allPoints[_currentPointIndex] = ValidateRegPoint(chartValuePosition, chart.Name);

                                // The recalculation fires OnFinishedCalculation, which redraws the
                                // charts with the moved point.
                                _pwmDataCalc.UpdateCalculations(_baseRPMValue, allPoints);
                            }
                        }
                    }));
            }
        }

        private ICommand _mouseLeaveCommand;
        /// <summary>
        /// Leaving the chart while still dragging commits the points, but the drag state stays set.
        /// </summary>
        public ICommand MouseLeaveCommand
        {
            get
            {
                return _mouseLeaveCommand
                    ?? (_mouseLeaveCommand = new RelayCommand<RoutedEventArgs>((e) =>
                    {
                        if (e is MouseEventArgs)
                        {
                            // Commits only when the button is still down and a drag is active.
                            if ((e as MouseEventArgs).LeftButton == MouseButtonState.Pressed)
                            {
                                if (_currentPoint != null) _pwmDataCalc.SetPointsRegisterValue();
                            }
                        }
                    }));
            }
        }


        private ICommand _mouseEnterCommand;
        /// <summary>
        /// Coming back over the chart with the button released ends a drag that was let go outside
        /// it.
        /// </summary>
        public ICommand MouseEnterCommand
        {
            get
            {
                return _mouseEnterCommand
                    ?? (_mouseEnterCommand = new RelayCommand<RoutedEventArgs>((e) =>
                    {
                        if (e is MouseEventArgs)
                        {
                            // Only the drag state is cleared; the arrow-key selection stays.
                            if ((e as MouseEventArgs).LeftButton == MouseButtonState.Released)
                            {
                                _currentPoint = null;
                            }
                        }
                    }));
            }
        }

        private ICommand _keyPress;
        /// <summary>
        /// Moves the last point picked by DataClick one step per arrow key, recalculates and
        /// commits at once.
        /// </summary>
        public ICommand KeyPress
        {
            get
            {
                return _keyPress
                    ?? (_keyPress = new RelayCommand<KeyEventArgs>((e) =>
                    {
                        // Any exception thrown inside this block is caught and discarded.
                        try
                        {
                            // Nothing has been picked yet, so there is no point to move.
                            if (_TrackingChartName == "") return;
                            Point selectedPoint = new Point();
                            if (_TrackingChartName == "cartesianChartRPM")
                            {
                                // The start is the point's current chart position, looked up by
                                // the shared index.
                                selectedPoint = new Point(  _rpmPoints[_currentPointIndex].X, _rpmPoints[_currentPointIndex].Y);
                            }
                            else if (_TrackingChartName == "cartesianChartCalcDuty")
                            {
                                selectedPoint = new Point(  _calcDutyPoints[_currentPointIndex].X, _calcDutyPoints[_currentPointIndex].Y);
                            }

                            if (e != null)
                            {
                                switch (e.Key)
                                {
                                    case Key.Up:
                                        // On the RPM chart one Up or Down step is one base RPM
                                        // value, so after the division below the register changes
                                        // by exactly 1.
                                        if (_TrackingChartName == "cartesianChartRPM") { selectedPoint.Y += _pwmDataCalc.BASE_RPM_VALUE; }
                                        else if (_TrackingChartName == "cartesianChartCalcDuty") { selectedPoint.Y += 1; }

                                        break;

                                    case Key.Down:
                                        if (_TrackingChartName == "cartesianChartRPM") { selectedPoint.Y -= _pwmDataCalc.BASE_RPM_VALUE; }
                                        else if (_TrackingChartName == "cartesianChartCalcDuty") { selectedPoint.Y -= 1; }
                                        
                                        break;

                                    case Key.Left:
                                            // Left and Right move by one chart unit, for example X
                                            // 50 becomes 51, which the scaling below turns into
                                            // 522.
                                            selectedPoint.X -= 1;
                                        break;

                                    case Key.Right:
                                            selectedPoint.X += 1;
                                        break;
                                    // Any other key leaves without recalculating.
                                    default:
                                        return;
                                }
                            }
                            else return;

                            // Unlike a drag, the key path rounds to whole register values and does
                            // no range clamping or mirroring.
                            double X = Math.Round(selectedPoint.X * 10.24, 0);
                            double Y = 0;

                            if (_TrackingChartName == "cartesianChartRPM")
                            {
                                // For example a point one base RPM step above 10 steps becomes 11.
                                Y = Math.Round(selectedPoint.Y / _pwmDataCalc.BASE_RPM_VALUE, 0);
                            }
                            else if (_TrackingChartName == "cartesianChartCalcDuty")
                            {
                                Y = Math.Round(selectedPoint.Y * 10.24, 0);
                            }

                            Point updatedValidatedPoint = new Point(X, Y);

                            // As in a drag, only the selected point is replaced and the others
                            // come from the parameter map.
                            Point[] allPoints = GetAllPoints();
                            allPoints[_currentPointIndex]= updatedValidatedPoint;

                            // The change is committed straight away, since a key press has no
                            // release step.
                            _pwmDataCalc.UpdateCalculations(_baseRPMValue, allPoints);
                            _pwmDataCalc.SetPointsRegisterValue();
                        }
                        catch { }
                    }));
            }
        }

        private ICommand _mouseLeftButtonUpCommand;
        /// <summary>
        /// Ends a drag, committing the points only if one was active.
        /// </summary>
        public ICommand MouseLeftButtonUpCommand
        {
            get
            {
                return _mouseLeftButtonUpCommand
                    ?? (_mouseLeftButtonUpCommand = new RelayCommand<RoutedEventArgs>((e) =>
                    {
                        if (e is MouseButtonEventArgs)
                        {
                            if (_currentPoint != null) _pwmDataCalc.SetPointsRegisterValue();
                            // Only the drag state is cleared; the chart name and index stay so the
                            // arrow keys still move the same point.
                            _currentPoint = null;
                        }
                    }));
            }
        }

        private ICommand _dataClickCommand;
        /// <summary>
        /// Picks the point nearest a click, out of the eight points of the clicked chart, and makes
        /// it the target for dragging and arrow keys.
        /// </summary>
        public ICommand DataClickCommand
        {
            get
            {
                return _dataClickCommand
                ?? (_dataClickCommand = new RelayCommand<ChartPoint>((chartPoint) =>
                {
                    // A click that hits no chart point is ignored.
                    if (chartPoint == null) return;

                    int closestPointIndex = 0;
                    // A point counts as hit only if its converted distance is at most 5; otherwise
                    // the previous selection stays.
                    double minDistance = 5;
                    var series = ((CartesianChart)chartPoint.ChartView).Series[2] as ScatterSeries;

                    // Both the candidate and the clicked point pass through the same PointToScreen
                    // on Series[2], and their straight-line distance is compared.
                    var findScreenPointDistance = new Func<ObservablePoint, KeyValuePair<ObservablePoint, double>>(op =>
                    {
                        var dataPoint = series.PointToScreen(new Point(op.X, op.Y));
                        var hoveredPoint = series.PointToScreen(new Point(chartPoint.X, chartPoint.Y));

                        return new KeyValuePair<ObservablePoint, double>(
                            op,
                            Math.Sqrt(Math.Pow(dataPoint.X - hoveredPoint.X, 2) + Math.Pow(dataPoint.Y - hoveredPoint.Y, 2)));
                    });

                    String chartName = ((CartesianChart)chartPoint.ChartView).Name;

                    if (chartName == "cartesianChartRPM")
                    {
                        // The nearest point is chosen only when at least one lies within the
                        // limit.
                        if (_rpmPoints.Any(op => findScreenPointDistance(op).Value <= minDistance))
                        {
                            var closestPointDistance = _rpmPoints.Select(p => findScreenPointDistance(p)).Min(p => p.Value);
                            // When points tie on distance, Last picks the later one in list order.
                            var closestPoint = _rpmPoints.Select(p => findScreenPointDistance(p)).Where(p => p.Value == closestPointDistance).Last().Key;

                            // The index is found in the same list, so it follows the eight-point
                            // order shared with GetAllPoints.
                            closestPointIndex = _rpmPoints.IndexOf(closestPoint);

                            // Setting both the point and the chart name turns on dragging and
                            // arrow-key moves for this point.
                            _currentPoint = _rpmPoints[closestPointIndex];
                            _TrackingPoint = _rpmPoints[closestPointIndex];
                            _currentPointIndex = closestPointIndex;
                            _TrackingChartName = chartName;
                        }
                    }
                    else if (chartName == "cartesianChartCalcDuty")
                    {
                        if (_calcDutyPoints.Any(op => findScreenPointDistance(op).Value <= minDistance))
                        {
                            var closestPointDistance = _calcDutyPoints.Select(p => findScreenPointDistance(p)).Min(p => p.Value);
                            var closestPoint = _calcDutyPoints.Select(p => findScreenPointDistance(p)).Where(p => p.Value == closestPointDistance).Last().Key;

                            closestPointIndex = _calcDutyPoints.IndexOf(closestPoint);

                            _currentPoint = _calcDutyPoints[closestPointIndex];
                            _TrackingPoint = _calcDutyPoints[closestPointIndex];
                            _currentPointIndex = closestPointIndex;
                            _TrackingChartName = chartName;
                        }
                    }
                }));
            }
        }

        private ICommand _writeParametersButtonClick;
        /// <summary>
        /// Sends the current parameters to the registers by delegating to the calculator.
        /// </summary>
        public ICommand WriteParametersButtonClick
        {
            get
            {
                return _writeParametersButtonClick
                    ?? (_writeParametersButtonClick = new RelayCommand<RoutedEventArgs>((e) =>
                    {
                        _pwmDataCalc.WriteToRegisters();
                    }));
            }
        }
    }
}
