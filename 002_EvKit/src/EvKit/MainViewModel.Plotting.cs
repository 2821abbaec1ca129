/*
 * Runs the live sensor plot and the view state that hangs off the selected stream. Setting
 * SensorStreamConfig stops streaming and loads the JSON config. It reconfigures the connection,
 * picks a fusion type from the main channel names, and then updates tabs, legend and axis range.
 * Incoming samples enter through handleSensorDataItem and are buffered per line in
 * plotterLineData. After samplesPerPoint events, UpdatePlot averages each buffer into one point
 * while holding the PlotModel SyncRoot lock. The refreshPlot flag gates point additions; pausing
 * or holding the left mouse button clears it, and FFT mode makes handleSensorDataItem drop
 * samples.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

using Connection;

using EvKit.SensorInfrastructure.Logger;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;

namespace EvKit
{
    public partial class MainViewModel : INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// Returns true only for a non-null config name starting with one of the two prefixes; null
        /// and every other name give false.
        /// </summary>
        public bool FIFOEnabledChannelSelected()
        {
            if (SensorStreamConfig != null)
            {
                if (SensorStreamConfig.StartsWith("KMX62_1_AXIS_") || SensorStreamConfig.StartsWith("KMX62[1D_"))
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }

            return false;
        }

        public string SensorStreamConfig
        {
            get
            {
                return this.sensorStreamConfig;
            }

            set
            {
                // While Offline, any value except "Offline" is dropped here, so neither the field
                // nor any bound property changes.
                if (value != "Offline" && Offline == true)
                {
                    return;
                }

                try
                {
                    // The stream is marked unconfigured and StreamChanging raised before any work;
                    // the finally block clears StreamChanging even when reading or parsing the
                    // file throws.
                    ConnectionInterface.streamConfigured = false;
                    this.StreamChanging = true;
                    // A running stream is stopped and waited on first, so the connection is
                    // reconfigured only after the old stream has ended.
                    if (!this.Offline && this.Streaming)
                    {
                        this.Streaming = false;
                        this.WaitForStreamingChange();
                    }

                    // The file list is loaded lazily on first use; if it is still empty
                    // afterwards, no JSON is loaded but configureStream below still runs.
                    if (this.streamConfigFilePaths.Count == 0)
                    {
                        this.CheckSensorStreamConfigFileList();
                    }

                    if (this.streamConfigFilePaths.Count > 0)
                    {
                        // JSON is loaded only for a known key whose path ends in ".json" or
                        // ".JSON"; any other case, such as ".Json", leaves StreamConfigJSON at its
                        // previous value.
                        if (value != null && this.streamConfigFilePaths.ContainsKey(value) && (this.streamConfigFilePaths[value].EndsWith(".json") || this.streamConfigFilePaths[value].EndsWith(".JSON")))
                        {
                            this.StreamConfigJSON = JsonConvert.DeserializeObject((File.ReadAllText(this.streamConfigFilePaths[value])));
                        }
                    }

                    ConnectionInterface.configureStream(true, "");
                }
                catch (Exception err)
                {
                    // Errors are logged and swallowed, so the setter still goes on to choose a
                    // fusion type and store the new value.
                    LogHelper.Instance.PrintToAppErrorLog("SensorStreamConfig: ", err);
                }
                finally
                {
                    this.StreamChanging = false;
                }

                // The first match wins: all three channels, then accelerometer plus magnetometer,
                // then accelerometer plus gyroscope. For example, a stream with only Accelerometer
                // and Gyroscope gives ACC__GYRO. Offline mode falls back to full fusion even
                // without the channels.
                if (this.GetMainChannelNames.Contains(MainSensorChannels.Accelerometer.ToString()) && this.GetMainChannelNames.Contains(MainSensorChannels.Magnetometer.ToString()) && this.GetMainChannelNames.Contains(MainSensorChannels.Gyroscope.ToString()))
                {
                    this.SensorFusionType = SensorFusionType.ACC__MAG__GYRO;
                }
                else if (this.GetMainChannelNames.Contains(MainSensorChannels.Accelerometer.ToString()) && this.GetMainChannelNames.Contains(MainSensorChannels.Magnetometer.ToString()))
                {
                    this.SensorFusionType = SensorFusionType.ACC__MAG;
                }
                else if (this.GetMainChannelNames.Contains(MainSensorChannels.Accelerometer.ToString()) && this.GetMainChannelNames.Contains(MainSensorChannels.Gyroscope.ToString()))
                {
                    this.SensorFusionType = SensorFusionType.ACC__GYRO;
                }
                else if (this.Offline == true)
                {
                    this.SensorFusionType = SensorFusionType.ACC__MAG__GYRO;
                }
                else
                {
                    this.SensorFusionType = SensorFusionType.NO__FUSION;
                }

                // The FFT data size is adjusted to DataODR on every assignment, even when the
                // config name did not change.
                this.AdjustPlotterFFTDataSize(this.DataODR);
                if (sensorStreamConfig != value)
                {
                    LogHelper.Instance.PrintToSystemLog($"Stream config: {value} ", false);
                }

                // The field is stored only after the stream and fusion type are set, so the three
                // notifications that follow let bindings read the new SelectedFusion and
                // StreamSupportsFusion together.
                this.sensorStreamConfig = value;
                this.RaisePropertyChanged("SensorStreamConfig");
                this.RaisePropertyChanged("SelectedFusion");
                this.RaisePropertyChanged("StreamSupportsFusion");
                // A null config stops here, after the notifications; stream name, tab visibility,
                // auto-streaming and legend keep their previous state.
                if (this.SensorStreamConfig == null)
                {
                    return;
                }

                this.SelectedSensorStream = this.SensorStreamName;
                this.WakeUpInterruptIsEnabled = this.StreamSupportsWakeUpInterrupt;
                this.StreamSupportsInclinometer = this.ChannelInPlotterChannels("Inclinometer", -1);
                this.StreamSupportsBarometer = this.ChannelInPlotterChannels("Pressure", -1) && this.ChannelInPlotterChannels("Temperature", -1);

                // Tab visibility is set on the UI thread; when the setter runs on another thread,
                // the update is marshalled synchronously with Invoke.
                if (myMainWindow.Dispatcher.CheckAccess())
                {
                    if (this.StreamSupportsFusion && this.streamConfigFilePaths.Count > 0)
                    {
                        this.myMainWindow.CubeTab.IsVisible = true;
                        this.myMainWindow.AirMouseTab.IsVisible = true;
                    }
                    else
                    {
                        this.myMainWindow.CubeTab.IsVisible = false;
                        this.myMainWindow.AirMouseTab.IsVisible = false;
                    }
                }
                else
                {
                    myMainWindow.Dispatcher.Invoke(() => {
                        if (this.StreamSupportsFusion && this.streamConfigFilePaths.Count > 0)
                        {
                            this.myMainWindow.CubeTab.IsVisible = true;
                            this.myMainWindow.AirMouseTab.IsVisible = true;
                        }
                        else
                        {
                            this.myMainWindow.CubeTab.IsVisible = false;
                            this.myMainWindow.AirMouseTab.IsVisible = false;
                        }
                    });
                }

                // Auto-start runs on a pool thread because EnableStreamingWhenConnected sleeps and
                // polls for up to several seconds.
                if (this.AutoStreaming == true && this.EVKReady == true)
                {
                    Task.Run(() => this.EnableStreamingWhenConnected());
                }

                // An empty config name is not copied into UserStreamConfig, so the last non-empty
                // user choice is kept.
                if (this.SensorStreamConfig != "")
                {
                    this.UserStreamConfig = this.SensorStreamConfig;
                }

                if (!this.StreamSupportsFusion)
                {
                    this.CalibrationWindowVisible = false;
                }

                if (myMainWindow.Dispatcher.CheckAccess())
                {
                    this.ToogleCubeAirMouseInclinometerTab();
                }
                else
                {
                    this.myMainWindow.Dispatcher.Invoke(() =>
                    {
                        this.ToogleCubeAirMouseInclinometerTab();
                    });
                }

                // The legend shows the trimmed stream name that was assigned from SensorStreamName
                // above.
                this.PlotModel.LegendTitle = this.SelectedSensorStream.Trim();
                this.updatePlotRange();
                this.PlotModel.InvalidatePlot(false);
            }
        }

        /// <summary>
        /// Cube and AirMouse tabs are shown only when the stream supports fusion and at least one
        /// config file path is known. The Inclinometer tab follows StreamSupportsInclinometer. It
        /// touches window elements, so callers run it on the dispatcher thread.
        /// </summary>
        private void ToogleCubeAirMouseInclinometerTab()
        {
            if (this.StreamSupportsFusion && this.streamConfigFilePaths.Count > 0)
            {
                this.myMainWindow.CubeTab.IsVisible = true;
                this.myMainWindow.AirMouseTab.IsVisible = true;
            }
            else
            {
                this.myMainWindow.CubeTab.IsVisible = false;
                this.myMainWindow.AirMouseTab.IsVisible = false;
            }

            if (this.StreamSupportsInclinometer)
            {
                this.myMainWindow.InclinometerTab.IsVisible = true;
            }
            else
            {
                this.myMainWindow.InclinometerTab.IsVisible = false;
            }
        }

        /// <summary>
        /// After an initial 500 ms wait, it polls up to 20 times at 350 ms intervals until both
        /// connection checks pass, and sets Streaming on the first success. The worst case is 500 +
        /// 20 × 350 = 7500 ms. The error is logged only if streaming is still off and no streaming
        /// change is in progress.
        /// </summary>
        private void EnableStreamingWhenConnected() {
            if (this.Streaming == true || this.SensorStreamConfig == null || this.SensorStreamConfig == "") {
                return;
            }

            Thread.Sleep(500);
            for (var i=0; i<20; i++) {
                if (!ConnectionInterface.IsConnected() || !this.IsConnected) {
                    Thread.Sleep(350);
                    continue;
                }

                this.Streaming = true;
                break;
            }

            if (this.Streaming != true && this.StreamingChanging != true) {
                LogHelper.Instance.PrintToAppErrorLog("MainViewModel::EnableStreamingWhenConnected: Unable to enable streaming automatically");
            }
        }

        /// <summary>
        /// With grids on, time mode styles only the Y axis. FFT mode uses long dashes on the Y axis
        /// and solid/dot lines on both bottom axes. Turning the grid off clears all three axes.
        /// </summary>
        public bool ShowGrid
        {
            get
            {
                return this.showGrid;
            }

            set
            {
                this.showGrid = value;

                if (value)
                {
                    if (!this.FFTPlotterInUse)
                    {
                        plotterAxis.MajorGridlineStyle = LineStyle.Solid;
                        plotterAxis.MinorGridlineStyle = LineStyle.Dot;
                    }
                    else
                    {
                        plotterAxis.MajorGridlineStyle = LineStyle.LongDash;
                        plotterAxisBottomLinear.MajorGridlineStyle = LineStyle.Solid;
                        plotterAxisBottomLinear.MinorGridlineStyle = LineStyle.Dot;
                        plotterAxisBottomLogarithmic.MajorGridlineStyle = LineStyle.Solid;
                        plotterAxisBottomLogarithmic.MinorGridlineStyle = LineStyle.Dot;
                    }
                }
                else
                {
                    plotterAxis.MajorGridlineStyle = LineStyle.None;
                    plotterAxis.MinorGridlineStyle = LineStyle.None;
                    plotterAxisBottomLinear.MajorGridlineStyle = LineStyle.None;
                    plotterAxisBottomLinear.MinorGridlineStyle = LineStyle.None;
                    plotterAxisBottomLogarithmic.MajorGridlineStyle = LineStyle.None;
                    plotterAxisBottomLogarithmic.MinorGridlineStyle = LineStyle.None;
                }

                this.RefreshPlot(true);
                this.RaisePropertyChanged("ShowGrid");
            }
        }

        /// <summary>
        /// refreshPlot is set to the inverse of the pause flag, which stops or resumes point
        /// additions in UpdatePlot and UpdatePlotWithValue.
        /// </summary>
        public bool PausePlotter
        {
            get
            {
                return this.pausePlotter;
            }

            set
            {
                this.pausePlotter = value;
                if (value)
                {
                    this.refreshPlot = false;
                }
                else
                {
                    this.refreshPlot = true;
                }

                this.RaisePropertyChanged("PausePlotter");
                // ConnectionStatus is raised as well, so bindings re-read it whenever the pause
                // state changes.
                this.RaisePropertyChanged("ConnectionStatus");
            }
        }

        public bool FFTPlotterInUse
        {
            get
            {
                return this.fftPlotterInUse;
            }

            set
            {
                // The flag is stored before ShowGrid is toggled. The ShowGrid setter branches on
                // FFTPlotterInUse, so restoring the saved value below reapplies gridline styles
                // for the new mode's axes.
                this.fftPlotterInUse = value;

               var showGridCurrent = ShowGrid;
                ShowGrid = false;
                if (this.fftPlotterInUse == true)
                {
                    myMainWindow.Data_range_label.Visibility = System.Windows.Visibility.Hidden;
                    myMainWindow.Data_range_slider.Visibility = System.Windows.Visibility.Hidden;
                    myMainWindow.Raw_data_button.Visibility = System.Windows.Visibility.Hidden;
                    // FFT mode forces raw data and hides the data range and raw-data controls that
                    // only apply to the time plot.
                    this.RawDataInUse = true;
                    ConfigureBottomAxisForFFT();
                    setAxisRange();

                    // The FFT timer first fires after 10 ms and then at the configured refresh
                    // interval; Change(-1, -1) below stops it again.
                    ConnectionInterface.fftTimer.Change(10, Properties.Settings.Default.FFT_refresh_interval);

                    ShowTriggeredPopupWindow(0);
                }
                else
                {
                    // Leaving FFT mode resets both axis types to linear before the time-domain
                    // range is applied.
                    PlotterYAxisType = PlotterAxisType.Linear;
                    PlotterXAxisType = PlotterAxisType.Linear;

                    myMainWindow.Data_range_label.Visibility = System.Windows.Visibility.Visible;
                    myMainWindow.Data_range_slider.Visibility = System.Windows.Visibility.Visible;
                    myMainWindow.Raw_data_button.Visibility = System.Windows.Visibility.Visible;
                    setAxisRange();
                    plotterAxis.AbsoluteMinimum = -2.1474836e+07;
                    plotterAxis.MinimumRange = 0.1;

                    plotterAxisBottom.IsAxisVisible = false;
                    plotterAxisBottom.Title = "";
                    this.ClearPlot();

                    ConnectionInterface.fftTimer.Change(-1, -1);
                    // The FFT buffers are emptied so that re-entering FFT mode does not start with
                    // stale samples.
                    for (int i = 0; i < PlotterFFTData.Count; i++)
                    {
                        PlotterFFTData[i].Clear();
                    }
                }

                ShowGrid = showGridCurrent;
                this.RaisePropertyChanged("FFTPlotterInUse");
                // This runs after the mode flag changes, so the Y axis title and absolute limits
                // match the new mode.
                ConfigureYAxisForFFT();
            }
        }

        /// <summary>
        /// Shows the bottom axis with a "Hz" title and larger ticks; Reset drops any previous zoom
        /// or pan on it.
        /// </summary>
        private void ConfigureBottomAxisForFFT()
        {
            plotterAxisBottom.IsAxisVisible = true;
            plotterAxisBottom.TextColor = OxyColors.Automatic;
            plotterAxisBottom.Title = "Hz";
            plotterAxisBottom.MajorTickSize = 35;
            plotterAxisBottom.MinorTickSize = 15;
            plotterAxisBottom.TitleFontWeight = 40;
            plotterAxisBottom.Reset();
        }

        /// <summary>
        /// The Y axis setup depends on mode. Logarithmic FFT gets a "dB" title and only a lower
        /// bound. Linear FFT gets "Magnitude" and is bounded below at 0. Time mode has no title and
        /// symmetric bounds. Reset applies the changes and clears zoom.
        /// </summary>
        private void ConfigureYAxisForFFT()
        {
            if (FFTPlotterInUse)
            {
                if (PlotterYAxisType == PlotterAxisType.Logarithmic)
                {
                    plotterAxis.Title = "dB";
                    plotterAxis.AbsoluteMinimum = -2.1474836e+07;
                }
                else if (PlotterYAxisType == PlotterAxisType.Linear)
                {
                    plotterAxis.Title = "Magnitude";
                    plotterAxis.AbsoluteMaximum = 2.1474836e+07;
                    plotterAxis.AbsoluteMinimum = 0;
                }
            }
            else
            {
                plotterAxis.Title = "";
                plotterAxis.AbsoluteMaximum = 2.1474836e+07;
                plotterAxis.AbsoluteMinimum = -2.1474836e+07;
            }
            plotterAxis.Reset();
        }

        /// <summary>
        /// Reads SystemParameters.MenuDropAlignment. When it is false, it sets the private static
        /// backing field to true through reflection, so later reads of the property return true.
        /// </summary>
        public static void SetAlignment()
        {
#pragma warning disable CS0219 // The variable 'fEnabled' is assigned but its value is never used
            Boolean fEnabled = false;
#pragma warning restore CS0219 // The variable 'fEnabled' is assigned but its value is never used
            fEnabled = SystemParameters.MenuDropAlignment;
            if (fEnabled == false)
            {
                Type t = typeof(SystemParameters);
                System.Reflection.FieldInfo fi = t.GetField("_menuDropAlignment", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
                fi.SetValue(null, true);

                fEnabled = SystemParameters.MenuDropAlignment;
            }
        }

        /// <summary>
        /// Attaches the axis-changed handler and builds the bottom-axis wrapper from the linear and
        /// logarithmic axes. It then binds the model to the plot control and hooks its WinForms
        /// mouse events. Only the Y axis and the linear bottom axis are added to the model here.
        /// </summary>
        public void SetupPlotModel()
        {
            plotterAxis.AxisChanged += this.plotterAxis_AxisChanged;
            plotterAxisBottom = new MyBottomAxis(this, plotterAxisBottomLinear, plotterAxisBottomLogarithmic);
            this.myMainWindow.MyPlot.Model = this.PlotModel;
            this.myMainWindow.MyPlot.MouseDown += new System.Windows.Forms.MouseEventHandler(this.MyPlot_MouseDown);
            this.myMainWindow.MyPlot.MouseUp += new System.Windows.Forms.MouseEventHandler(this.MyPlot_MouseUp);

            this.PlotModel.LegendTitle = SensorStreamConfig;
            PlotModel.Axes.Add(plotterAxis);
            PlotModel.Axes.Add(plotterAxisBottomLinear);
            this.updatePlotRange();

            this.enableAutoScaling();

            this.RaisePropertyChanged("PlotModel");

            this.SetReferenceLinePlot(this.ReferenceLineVisible);
        }

        /// <summary>
        /// Releasing the left button resumes point additions, unless the plotter is paused.
        /// </summary>
        private void MyPlot_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            if (!this.PausePlotter && e.Button == System.Windows.Forms.MouseButtons.Left)
            {
                this.refreshPlot = true;
            }
        }

        /// <summary>
        /// Pressing the left button freezes point additions, so the view holds still while the user
        /// drags or zooms.
        /// </summary>
        private void MyPlot_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            if (!this.PausePlotter && e.Button == System.Windows.Forms.MouseButtons.Left)
            {
                this.refreshPlot = false;
            }
        }

        // Remove older data item when range is reached
        private void AdaptToDataRange(List<DataPoint> Points)
        {
            if (RollMode)
            {
                // clears the old data points before resetting length - smoother scrolling
                Points.Clear();
            }
            else
            {
                // Points are trimmed from the front until fewer than SampleRange remain, so the
                // caller's next Add keeps the count at or below SampleRange. For example, with
                // SampleRange 1000 and 1000 points, one point is removed, and the next Add brings
                // the count back to 1000.
                while (Points.Count >= SampleRange)
                    Points.RemoveAt(0);
            }
        }

        /// <summary>
        /// Each line turns its buffered samples into a single point at x = plotterIndex, using
        /// their average, and the buffer is emptied. For example, buffered values 1, 2 and 6 give y
        /// = 3. The caller holds the PlotModel SyncRoot lock.
        /// </summary>
        private void UpdatePlot()
        {
            if (refreshPlot == false)
            {
                return;
            }

            for (int i = 0; i < plotterLines.Count; i++)
            {
                var series = plotterLines[i];
                if (series.Points.Count >= SampleRange)
                {
                    // Remove older data item when range is reached
                    AdaptToDataRange(series.Points);
                }

                // Lines with no buffer yet, or with an empty buffer, get no point for this index.
                if (plotterLineData.Count >= (i + 1))
                {
                    if (plotterLineData[i].Count > 0)
                    {
                        if (plotterLineData.Count >= (i + 1))
                        {
                            series.Points.Add(new DataPoint(this.plotterIndex, plotterLineData[i].Average()));
                            plotterLineData[i].Clear();
                        }
                    }
                }
            }

            // plotterIndex advances on every call, even when no line received a point, so x values
            // stay tied to the update count.
            this.plotterIndex += 1;
        }

        /// <summary>
        /// Appends one value to the first line only. It keeps the line's x values increasing by one
        /// from the last point, or starts at 0 on an empty line. Trimming to SampleRange is skipped
        /// in FFT mode.
        /// </summary>
        private void UpdatePlotWithValue(double value)
        {
            if (this.refreshPlot == false)
            {
                return;
            }

            if (plotterLines.Count < 1)
            {
                return;
            }

            var orderedDict = new List<LineSeries>();
            var pointsOrder = new List<double>();
            orderedDict.Add(plotterLines[0]);
            pointsOrder.Add(value);

            // A hack to set the x values of the plot monotonicly increasing
            double XValue;
            if (orderedDict[0].Points.Count > 0)
            {
                XValue = orderedDict[0].Points[orderedDict[0].Points.Count - 1].X + 1;
            }
            else
            {
                XValue = 0;
            }

            int i = 0;
            foreach (var series in orderedDict)
            {
                if (!this.FFTPlotterInUse)
                {
                    if (series.Points.Count >= SampleRange)
                    {
                        AdaptToDataRange(series.Points);
                    }
                }

                series.Points.Add(new DataPoint(XValue, pointsOrder[i]));
                i++;
            }
        }

        public void ClearPlot()
        {
            // Every series in the model is cast to LineSeries, so the model must hold only
            // LineSeries, as AddLineSeriesForPlotter creates.
            lock (this.PlotModel.SyncRoot)
            {
                foreach (var dataSeries in this.PlotModel.Series)
                {
                    ((LineSeries)dataSeries).Points.Clear();
                }
            }

            // Axes are reset after the lock is released, and then a forced refresh redraws the
            // empty plot.
            PlotModel.ResetAllAxes();
            this.RefreshPlot(true);
        }

        /// <summary>
        /// Chooses how many sample events are averaged into one plotted point, from ODR and
        /// SampleRange. For example, with ODR 20000, SampleRange 2000 and autoscaling off, the
        /// first block gives 3. With ODR 30000 and SampleRange 3200, it gives 6, then ×3 = 18, then
        /// ×3 = 54; with autoscaling on, it becomes ×7 = 378.
        /// </summary>
        private void setSamplesPerPoint()
        {
            samplesPerPoint = 1;
            if (this.ODR > 12000)
            {
                if (SampleRange >= 1000 && SampleRange <= 1500)
                {
                    samplesPerPoint = 2;
                }
                else if (SampleRange > 1500 && SampleRange <= 2000)
                {
                    samplesPerPoint = 3;
                }
                else if (SampleRange > 2000 && SampleRange <= 2500)
                {
                    samplesPerPoint = 4;
                }
                else if (SampleRange > 2500 && SampleRange <= 3000)
                {
                    samplesPerPoint = 5;
                }
                else if (SampleRange > 3000 && SampleRange <= 3500)
                {
                    samplesPerPoint = 6;
                }
                else if (SampleRange > 3500 && SampleRange <= 4000)
                {
                    samplesPerPoint = 7;
                }
                else if (SampleRange > 4000 && SampleRange <= 4500)
                {
                    samplesPerPoint = 8;
                }
                else if (SampleRange > 4500)
                {
                    samplesPerPoint = 10;
                }
            }

            if (this.ODR > 24000)
            {
                if (SampleRange > 500 && SampleRange < 1000)
                {
                    samplesPerPoint = 4;
                }
                else if (SampleRange >= 1000)
                {
                    samplesPerPoint *= 3;
                }

                if (SampleRange >= 2000 && SampleRange < 3000)
                {
                    samplesPerPoint *= 2;
                }

                if (SampleRange >= 3000 && SampleRange < 4000)
                {
                    samplesPerPoint *= 3;
                }
                else if (SampleRange >= 4000)
                {
                    samplesPerPoint *= 4;
                }
            }

            // The autoscaling branches use strict bounds, so an ODR of exactly 12000 or 24000
            // matches none of them and keeps the earlier value.
            if (AutoScaling)
            {
                if (this.ODR > 3000 && SampleRange >= 4000 && ODR < 12000)
                {
                    samplesPerPoint = 2;
                }
                else if (this.ODR > 12000 && this.ODR < 24000)
                {
                    if (SampleRange >= 900 && SampleRange < 1000)
                    {
                        samplesPerPoint = 2;
                    }
                    else if (SampleRange >= 1000 && SampleRange < 4000)
                    {
                        samplesPerPoint *= 2;
                    }
                    else if (SampleRange >= 4000)
                    {
                        samplesPerPoint *= 4;
                    }
                }
                else if (this.ODR > 24000)
                {
                    if (SampleRange > 400 && SampleRange < 1000)
                    {
                        samplesPerPoint += 2;
                    }
                    else if (SampleRange >= 1000 && SampleRange < 4000)
                    {
                        samplesPerPoint *= 7;
                    }
                    else if (SampleRange >= 4000 && SampleRange < 5000)
                    {
                        samplesPerPoint *= 8;
                    }
                    else if (SampleRange == 5000)
                    {
                        samplesPerPoint *= 9;
                    }
                }
            }

            // Averaging is shown as on whenever more than one sample event is combined into a
            // point.
            if (samplesPerPoint == 1)
            {
                this.Averaging = false;
            }
            else
            {
                this.Averaging = true;
            }
        }

        public void handleSensorDataItem(SensorDataEvent e)
        {
            // Samples are dropped in FFT mode, offline, during a streaming change, while stopped,
            // for a null event, and whenever the plotter tab is not selected.
            if (this.FFTPlotterInUse)
            {
                return;
            }

            if (this.Offline)
            {
                return;
            }

            if (this.StreamingChanging || !this.Streaming)
            {
                return;
            }

            if (e == null || this.SelectedTab != SelectedTab.Plotter)
            {
                return;
            }

            // This is recomputed on every event, so changes to ODR or SampleRange take effect on
            // the next sample.
            this.setSamplesPerPoint();

            if (this.WakeUpInterruptIsVisible && this.WakeUpInterruptIsEnabled && !this.PausePlotter)
            {
                if (e.SENSOR_DATA != null)
                {
                    // The wake-up check uses the last element of the event's SENSOR_DATA.
                    this.ShowTriggeredPopupWindow(e.SENSOR_DATA[e.SENSOR_DATA.Length - 1]);
                }
            }

            int j = 0;
            // The stream's line indexes map position j in the event arrays to a plot line.
            // Processed values are used in raw mode with an inclinometer, raw values in other raw
            // cases, and SENSOR_DATA otherwise. When SENSOR_DATA is shorter than the index list,
            // nothing is buffered for the event, but j still advances.
            foreach (var index in plotterSubChannelLineIndexes[e.STREAM_INDEX])
            {
                if (e.SENSOR_DATA.Length >= plotterSubChannelLineIndexes[e.STREAM_INDEX].Length)
                {
                    // Buffers are created on demand, so plotterLineData always has an entry for
                    // the highest line index seen.
                    while (plotterLineData.Count < index + 1)
                    {
                        plotterLineData.Add(new List<double>());
                    }

                    if (RawDataInUse)
                    {
                        if (StreamSupportsInclinometer)
                        {
                            plotterLineData[index].Add(e.PROCESSED_SENSOR_DATA[j]);
                        }
                        else
                        {
                            plotterLineData[index].Add(e.RAW_SENSOR_DATA[j]);
                        }
                    }
                    else
                    {
                        plotterLineData[index].Add(e.SENSOR_DATA[j]);
                    }
                }

                j++;
            }

            sampleCount++;
            // Once samplesPerPoint events have been buffered, the points are added under the model
            // lock and the counter restarts. For example, with samplesPerPoint 3, every third
            // event produces one point per line.
            if (sampleCount >= samplesPerPoint)
            {
                lock (this.PlotModel.SyncRoot)
                {
                    this.UpdatePlot();
                }

                sampleCount = 0;
            }

            // The redraw and sub-channel view update run only on events that produced points, not
            // on every sample.
            if (sampleCount == 0 && this.SelectedTab == SelectedTab.Plotter)
            {
                this.RefreshPlot();
                this.Add2SubChannelView(e);
            }
        }

        /// <summary>
        /// A check runs only when at least 68 ms have passed since the last one, and not while
        /// paused. This is called from the data path, so the window work is queued to the UI thread
        /// with BeginInvoke. The popup exists only while wake-up is detected, and notifications are
        /// sent only on the transitions into and out of that state.
        /// </summary>
        /// <summary>
        /// STREAMING_STOP closes the wake-up popup, since no later sample will close it.
        /// </summary>
        private void ShowTriggeredPopupWindow(PopUpWindowVisibleType type, bool sendNotification = true)
        {
            // The check runs later on the UI thread, so it sees the popup state at that moment.
            // Any other type value does nothing, and a false sendNotification closes the popup
            // without a notification.
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (type == PopUpWindowVisibleType.STREAMING_STOP && popUpWindow != null)
                {
                    if (sendNotification)
                    {
                        SendNotificationEvent(new Notification { Type = "Back to sleep" });
                    }
                    popUpWindow.Close();
                    popUpWindow = null;
                }
            }));
        }

        private void ShowTriggeredPopupWindow(double sensordata)
        {
            try
            {
                long elapsedMs = timer.ElapsedMilliseconds;
                if(Math.Abs(elapsedMs - wakeUpPopUpRefreshingValue) >= wakeUpPopUpRefreshRate && !PausePlotter)
                {
                    // The throttle timestamp is updated when a check is queued, not when it runs,
                    // so queued checks are spaced by at least the refresh rate.
                    wakeUpPopUpRefreshingValue = elapsedMs;

                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    if (WakeUpDetectedInStream(sensordata))
                    {
                        if (popUpWindow == null)
                        {
                                SendNotificationEvent(new Notification { Type = "Wake up" });
                                popUpWindow = new TriggeredPopUpWindow(myMainWindow, Properties.Settings.Default.WakeUpMessage, "", WakeUpImageName);
                                myMainWindow.CenterWindow2Plotter(popUpWindow);
                                popUpWindow.Show();
                            }
                        }
                        else
                        {
                            if (popUpWindow != null)
                            {
                                SendNotificationEvent(new Notification { Type = "Back to sleep" });
                                popUpWindow.Close();
                                popUpWindow = null;
                            }
                        }
                    }));
                }
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e);
            }
        }

        public void updatePlotterTitles(bool resetToDefault = false)
        {
            var axisNames = new[] { "X", "Y", "Z" };
            int plotterIndex = 1;

            foreach (var plotItem in plotterData)
            {
                int i = 0;
                foreach (var index in (List<int>)plotItem["sub_channel_line_indexes"])
                {
                    if (resetToDefault && plotterIndex == 1 && index < axisNames.Length)
                    {
                        plotterLines[index].Title = axisNames[index];
                    }
                    else
                    {
                        plotterLines[index].Title = ((List<string>)plotItem["sub_channels"])[i];
                        if (!RawDataInUse)
                        {
                            plotterLines[index].Title += $" ({plotItem["unit"]})";
                        }
                    }

                    i++;
                }

                plotterIndex++;
            }

            this.updatePlotRange();
        }

        /// <summary>
        /// Reset is needed after setting the range so the axis drops any zoom and uses the new
        /// Minimum and Maximum.
        /// </summary>
        private void updatePlotRange()
        {
            this.setAxisRange();
            plotterAxis.Reset();
        }

        private void enableAutoScaling()
        {
            if (AutoScaling)
            {
                // NaN limits let the axis size itself from the plotted data.
                plotterAxis.Minimum = double.NaN;
                plotterAxis.Maximum = double.NaN;
                plotterAxis.Reset();
            }

            return;
        }

        private void setAxisRange()
        {
            // Manual ranges depend on the data shown. Raw pressure with temperature uses -100000
            // to 2100000, other raw data ±34000 and processed data ±2200. FFT mode then replaces
            // these.
            if (!AutoScaling)
            {
                if (RawDataInUse)
                {
                    // Use Magnetometer scale * 2 for all other when in raw mode
                    if (this.GetCurrentChannels.Contains(MainSensorChannels.Pressure.ToString()) && this.GetCurrentChannels.Contains(MainSensorChannels.Temperature.ToString()))
                    {
                        plotterAxis.Maximum = 2100000;
                        plotterAxis.Minimum = -100000;
                    }
                    else
                    {
                        plotterAxis.Maximum = 34000;
                        plotterAxis.Minimum = -34000;
                    }
                }
                else
                {
                    plotterAxis.Maximum = 2200;
                    plotterAxis.Minimum = -1 * 2200;
                }

                // FFT Y Axis min and max values: same as app startup
                if (this.FFTPlotterInUse)
                {
                    setYAxisMinAndMaxForFFT();
                }
            }
            else
            {
                this.enableAutoScaling();
            }
        }

        private void setYAxisMinAndMaxForFFT()
        {
            // FFT Y Axis min and max values: same as app startup
            if (plotterYAxisType == PlotterAxisType.Logarithmic)
            {
                // The logarithmic FFT axis spans 20·log10(0.1) = -20 dB to 20·log10(1) = 0 dB.
                plotterAxis.Minimum = (20 * (Math.Log10(0.1)));
                plotterAxis.Maximum = (20 * (Math.Log10(1)));
            }
            else
            {
                // The last actual linear FFT range is restored unless both limits are zero, which
                // falls back to 0 to 3000.
                if (!(plotterYAxisLastActualLinearMinimum == 0 && plotterYAxisLastActualLinearMaximum == 0))
                {
                    plotterAxis.Maximum = plotterYAxisLastActualLinearMaximum;
                    plotterAxis.Minimum = plotterYAxisLastActualLinearMinimum;
                }
                else
                {
                    plotterAxis.Maximum = 3000;
                    plotterAxis.Minimum = 0;
                }
            }
        }

        private void AddLineSeriesForPlotter(int seriesIndex)
        {
            // Colors come from colorList by series index; indexes beyond its length get OxyPlot's
            // automatic color.
            var lineSeries = new LineSeries() { LineStyle = LineStyle.Solid, StrokeThickness = strokeThickness };

            if (seriesIndex < colorList.Length)
            {
                lineSeries.Color = colorList[seriesIndex];
            }
            else
            {
                lineSeries.Color = OxyColors.Automatic;
            }

            plotterLines.Add(lineSeries);
            // Each new line gets a matching FFT queue of the default length, so plotterLines and
            // plotterFFTData stay index-aligned as long as lines are added only through here.
            plotterFFTData.Add(new FixedSizedQueue<double>(ConnectionInterface.defaultFFTBufferLength));
            PlotModel.Series.Add(lineSeries);
        }
    }
}
