/*
 * Holds the loaded board and stream configuration JSON, reads values from it by dotted paths, and
 * keeps the buffers and per-channel lists the plotters use. The file-path ReadJSON parses a file
 * and hands the result to the dynamic overload, which walks the path one segment at a time.
 * ReadBoardConfigJSON and ReadStreamConfigJSON run that walk on the stored documents and return
 * null when none is loaded. Setters notify bindings through RaisePropertyChanged.
 * AdjustPlotterFFTDataSize derives one FFT buffer length from the data rate and settings, then
 * applies it to both bottom axes, the FFT queues and the Hamming window so they all match.
 */
using Connection;
using EvKit.Properties;
using EvKit.SensorInfrastructure.Interfaces;
using EvKit.SensorInfrastructure.Logger;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace EvKit
{
  public partial class MainViewModel : INotifyPropertyChanged, IDisposable
  {
    #region Configuration JSON
    private bool board_config_set = false;
    public bool BoardConfigSet { get => board_config_set; set { board_config_set = value; RaisePropertyChanged("BoardConfigSet"); } }

    #region Read JSON from File \ Stream
    /// <summary>
    /// Returns null without logging when the path is empty, lacks a ".json" or ".JSON" ending (so
    /// ".Json" is rejected) or names no existing file. Read or parse failures are logged and also
    /// give null. Failures while walking the path are handled inside the dynamic overload.
    /// </summary>
    public dynamic ReadJSON(String JSONFile, String JSONPath)
    {
      if (
        (JSONFile != "") &&
        (JSONFile.EndsWith(".json") || JSONFile.EndsWith(".JSON")) &&
        File.Exists(JSONFile)
        )
      {
        try
        {
          var retVal = ReadJSON(JsonConvert.DeserializeObject(File.ReadAllText(JSONFile)), JSONPath);
          return retVal;
        }
        catch (Exception ex)
        {
          LogHelper.Instance.PrintToAppErrorLog(string.Format("ReadJSON: Error when reading: {0} ", JSONFile), ex, LogMsgType.ERROR);
          return null;
        }
      }
      else
      {
        return null;
      }
    }

    /// <summary>
    /// Splits the path on dots, so "configuration.stream_config.directory" becomes three names, and
    /// calls GetValue with each name on the node reached so far. If a middle name is missing,
    /// GetValue yields null and the next call on null throws. That exception is logged and the
    /// method returns null. On success the result is the node itself, so callers convert it with
    /// ToString or a cast.
    /// </summary>
    public dynamic ReadJSON(dynamic JSONFile, String JSONPath)
    {
      dynamic retVal = null;
      try
      {
        retVal = JSONFile;
        string[] PropertyList = JSONPath.Split('.');
        foreach (var Prop in PropertyList)
        {
          retVal = retVal.GetValue(Prop);
        }
      }
      catch (Exception ex)
      {
        LogHelper.Instance.PrintToAppErrorLog(string.Format("ReadJSON {0}, {1}: ", JSONFile.ToString(), JSONPath.ToString()), ex, LogMsgType.ERROR);
      }
      return retVal;
    }

    /// <summary>
    /// Returns null when no board document is loaded. Otherwise it returns whatever the path walk
    /// yields, which is null for a broken path.
    /// </summary>
    public object ReadBoardConfigJSON(string JSONPath)
    {
      object retVal = null;
      if (BoardConfigJSON != null)
      {
        retVal = ReadJSON(BoardConfigJSON, JSONPath);
      }
      return retVal;
    }

    public object ReadStreamConfigJSON(string JSONPath)
    {
      object retVal = null;
      if (StreamConfigJSON != null)
      {
        retVal = ReadJSON(StreamConfigJSON, JSONPath);
      }
      return retVal;
    }
    #endregion

    #region Board
    private dynamic board_config_json;
    public dynamic BoardConfigJSON
    {
      get => board_config_json;
      set
      {
        board_config_json = value;
        RaisePropertyChanged("BoardConfigJSON");
      }
    }

    private string board_doc_from_json;
    public string BoardDocFromJSON
    {
      get => Convert.ToString(board_doc_from_json);
      set
      {
        board_doc_from_json = value;
        RaisePropertyChanged("BoardDocFromJSON");
      }
    }
    /// <summary>
    /// Assigning a new collection raises a change for the property. Adds and removes on the
    /// existing collection notify through the ObservableCollection itself.
    /// </summary>
    private ObservableCollection<int> board_config_vids = new ObservableCollection<int>();
    public ObservableCollection<int> BoardConfigVids { get => board_config_vids; set { board_config_vids = value; RaisePropertyChanged("BoardConfigVids"); } }

    private ObservableCollection<int> board_config_pids = new ObservableCollection<int>();
    public ObservableCollection<int> BoardConfigPids { get => board_config_pids; set { board_config_pids = value; RaisePropertyChanged("BoardConfigPids"); } }

    #endregion

    #region Stream

    private dynamic stream_config_json;
    public dynamic StreamConfigJSON
    {
      get => stream_config_json;
      set
      {
        stream_config_json = value;
        RaisePropertyChanged("StreamConfigJSON");
      }
    }

    private string stream_doc_from_json;
    public string StreamDocFromJSON
    {
      get => Convert.ToString(stream_doc_from_json);
      set
      {
        stream_doc_from_json = value;
        RaisePropertyChanged("StreamDocFromJSON");
      }
    }

    /// <summary>
    /// Turns forward slashes into backslashes, so "configs/streams" becomes "configs\streams".
    /// Path.Combine with one argument returns it unchanged. With no board document loaded, or no
    /// such path, ToString is called on null and throws. The catch logs this and the method returns
    /// "".
    /// </summary>
    private string GetStreamConfDir(string boardConfig)
    {
      string retVal = "";
      try
      {
        retVal = Path.Combine(ReadBoardConfigJSON("configuration.stream_config.directory").ToString().Replace("/", "\\"));
      }
      catch (Exception ex)
      {
        LogHelper.Instance.PrintToAppErrorLog("GetStreamConfDir: ", ex, LogMsgType.ERROR);
      }
      return retVal;
    }
    private string stream_conf_dir = "";

    public string StreamConfDir
    {
      get => stream_conf_dir;
      set { stream_conf_dir = value; RaisePropertyChanged("StreamConfDir"); }
    }

    #endregion
    #endregion

    #region Property Changed
    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// Copying the delegate to a local first means that a subscriber removed between the null check
    /// and the call cannot make the invocation hit null.
    /// </summary>
    protected void RaisePropertyChanged(string property)
    {
      PropertyChangedEventHandler handler = PropertyChanged;
      if (null != handler)
      {
        handler(this, new PropertyChangedEventArgs(property));
      }
    }

    public void RefreshProperty(string property)
    {
      RaisePropertyChanged(property);
    }

    #region Dispose
    /// <summary>
    /// Only suppresses finalization. This method releases no resources.
    /// </summary>
    public void Dispose()
    {
      GC.SuppressFinalize(this);
    }
    #endregion
    #endregion

    /// <summary>
    /// Does nothing in messaging or test mode and during a register dump. The single "|" evaluates
    /// both flags, but the result matches "||". Mouse.OverrideCursor is set through the dispatcher
    /// because it belongs to the UI thread, and Invoke blocks the caller until that is done.
    /// </summary>
    public void ShowWaitCursor(bool showWaitCursor = true)
    {
      if (Application.Current is App && (((App)Application.Current).MessagingMode | ((App)Application.Current).TestMode))
      {
        return;
      }
      if (PerformingRegisterDump)
      {
        return;
      }
      Application.Current.Dispatcher.Invoke(() =>
      {
        // "&&" binds tighter than "||". The early exit is taken when a wait cursor is requested
        // and already shown, or when the normal cursor is requested and no wait cursor is set.
        if (showWaitCursor && Mouse.OverrideCursor == Cursors.Wait ||
            !showWaitCursor && Mouse.OverrideCursor != Cursors.Wait)
        {
          return;
        }
        Mouse.OverrideCursor = showWaitCursor ? Cursors.Wait : null;
      });
    }

    /// <summary>
    /// Getter-only lists are changed in place by callers, and no property change is raised for
    /// them.
    /// </summary>
    private List<List<double>> plotterLineData = new List<List<double>>();
    public List<List<double>> PlotterLineData { get => plotterLineData; }

    private List<FixedSizedQueue<double>> plotterFFTData = new List<FixedSizedQueue<double>>();
    public List<FixedSizedQueue<double>> PlotterFFTData { get => plotterFFTData; }

    /// <summary>
    /// Starts at the default FFT buffer length. AdjustPlotterFFTDataSize replaces it whenever the
    /// buffer size changes.
    /// </summary>
    private double[] hammingPeriod = MathNet.Numerics.Window.HammingPeriodic(ConnectionInterface.defaultFFTBufferLength);
    public double[] HammingPeriod { get => hammingPeriod; set { hammingPeriod = value; RaisePropertyChanged("HammingPeriod"); } }

    /// <summary>
    /// Rates at or above a threshold snap up to a nominal rate, and sizeMultiplier records the
    /// ratio. For example, 24000 becomes 25600 with a multiplier of 25600/24000 ≈ 1.067. Rates
    /// below 6000 are kept as they are, with a multiplier of 1. A nonzero user setting overrides
    /// the rate as the buffer length, and the result is clamped to the min/max settings. With min
    /// 1024, max 16384 and no user value, 25600 clamps to 16384.
    /// </summary>
    private void AdjustPlotterFFTDataSize(int currentODR)
    {
      int minBuffer = Settings.Default.FFT_min_buffer_length;
      int maxBuffer = Settings.Default.FFT_max_buffer_length;
      int userDefinedBuffer = Settings.Default.User_defined_FFT_buffer_length;

      float sizeMultiplier = 1;
      if (currentODR >= 23000)
      {
        sizeMultiplier = 25600f / currentODR;
        currentODR = 25600;
      }
      else if (currentODR >= 12000)
      {
        sizeMultiplier = 12800f / currentODR;
        currentODR = 12800;
      }
      else if (currentODR >= 9500)
      {
        sizeMultiplier = 10000f / currentODR;
        currentODR = 10000;
      }
      else if (currentODR >= 6000)
      {
        sizeMultiplier = 6400f / currentODR;
        currentODR = 6400;
      }

      int ODRbasedBufferSize = userDefinedBuffer != 0 ? userDefinedBuffer : currentODR;

      //Buffer length gets the last specified data (ODRbasedBufferSize) but is minimum as high as FFT_min_buffer_length and maximum as high as FFT_max_buffer_length
      int currentFFTbufferSize = ODRbasedBufferSize > minBuffer ? ODRbasedBufferSize : minBuffer;

      if (currentFFTbufferSize > maxBuffer)
        currentFFTbufferSize = maxBuffer;

      // The local shadows the field, so "this." is needed to store the result where other members
      // can read it.
      this.currentFFTbufferSize = currentFFTbufferSize;

      plotterAxisBottomLinear.AdjustSize(currentODR, currentFFTbufferSize, sizeMultiplier);
      plotterAxisBottomLogarithmic.AdjustSize(currentODR, currentFFTbufferSize, sizeMultiplier);

      // With a FIFO channel selected, only the single shared queue is resized. Otherwise every
      // per-line queue in PlotterFFTData gets the new limit.
      if (FIFOEnabledChannelSelected())
      {
        ConnectionInterface.fftQueue.MaxSize = currentFFTbufferSize;
      }
      else
      {
        for (int i = 0; i < PlotterFFTData.Count; i++)
        {
          PlotterFFTData[i].MaxSize = currentFFTbufferSize;
        }
      }
      // The window is rebuilt at the buffer length so that it can be applied element by element to
      // a full buffer. The setter raises the change.
      HammingPeriod = MathNet.Numerics.Window.HammingPeriodic(currentFFTbufferSize);
    }

    /// <summary>
    /// Keeps the last whitespace-separated word of each DChannelList entry, so "Channel 1 X" gives
    /// "X". Returns an empty array when the list is empty.
    /// </summary>
    public string[] GetCurrentChannels
    {
      get
      {
        string[] _GetCurrentChannels = new string[0];
        if (DChannelList.Count > 0)
        {
          //Separate channel names
          _GetCurrentChannels = System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Select(System.Linq.Enumerable.ToList(DChannelList), x => x.Split().Last()));
        }
        return _GetCurrentChannels;
      }
    }
    /// <summary>
    /// Reads only the first entry of plotterChannelNames and keeps the last word of each name in
    /// it. Returns an empty array when no names are stored.
    /// </summary>
    public string[] GetMainChannelNames
    {
      get
      {
        string[] _GetMainChannelNames = new string[0];
        if (plotterChannelNames.Count > 0)
        {
          //Separate channel names
          _GetMainChannelNames = System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Select(System.Linq.Enumerable.ToList(plotterChannelNames[0]), x => x.Split().Last()));
        }
        return _GetMainChannelNames;
      }
    }

    private List<int> plotterChannelLengths = new List<int>();
    public List<int> PlotterChannelLengths { get => plotterChannelLengths; }

    private List<double> plotterSIMultipliers = new List<double>();
    public List<double> PlotterSIMultipliers { get => plotterSIMultipliers; }

    private List<double> plotterSIOffsets = new List<double>();
    public List<double> PlotterSIOffsets { get => plotterSIOffsets; }

    private List<string[]> plotterChannelNames = new List<string[]>();
    public List<string[]> PlotterChannelNames { get => plotterChannelNames; }

    private List<int[]> plotterChannelLineIndexes = new List<int[]>();
    public List<int[]> PlotterChannelLineIndexes { get => plotterChannelLineIndexes; }

    private List<int[]> plotterSubChannelLineIndexes = new List<int[]>();
    public List<int[]> PlotterSubChannelLineIndexes { get => plotterSubChannelLineIndexes; }

    private List<int[]> hiddenSubChannelLineIndexes = new List<int[]>();
    public List<int[]> HiddenSubChannelLineIndexes { get => hiddenSubChannelLineIndexes; }

    private List<List<string>> plotterSubChannelDataNames = new List<List<string>>();
    public List<List<string>> PlotterSubChannelDataNames { get => plotterSubChannelDataNames; }
    #region dynamic table
    /// <summary>
    /// Each read also sets the grid border to 1 when rows exist and 0 when empty. The setter
    /// notifies only when a different collection instance is assigned.
    /// </summary>
    public ObservableCollection<DynamicTableDataItem> DTableData
    {
      get
      {
        if (dynamicTableData.Count > 0)
        {
          DTableDataDataGridBorderTickness = 1;
        }
        else
        {
          DTableDataDataGridBorderTickness = 0;
        }
        return dynamicTableData;
      }
      set
      {
        if (dynamicTableData != value)
        {
          dynamicTableData = value;
          RaisePropertyChanged("DTableData");
        }
      }
    }
    /// <summary>
    /// Notifies only on a change of reference. Reassigning the same instance raises nothing.
    /// </summary>
    public ObservableCollection<DynamicTableDataItem> DTableMacroContent
    {
      get
      {
        return this.dynamicTableMacroControl;
      }
      set
      {
        if (this.dynamicTableMacroControl != value)
        {
          this.dynamicTableMacroControl = value;
          RaisePropertyChanged("DTableMacroContent");
        }
      }
    }
    /// <summary>
    /// Notifies only on a change of reference. Edits inside the collection rely on
    /// ObservableCollection's own events.
    /// </summary>
    public ObservableCollection<MacroData> MacroDataControl
    {
      get
      {
        return this.dynamicMacroControl;
      }
      set
      {
        if (this.dynamicMacroControl != value)
        {
          this.dynamicMacroControl = value;
          RaisePropertyChanged("MacroDataControl");
        }
      }
    }
    /// <summary>
    /// Notifies only when a different collection instance is assigned.
    /// </summary>
    public ObservableCollection<DynamicTableDataItem> DTableDataADC
    {
      get
      {
        return dynamicTableDataadc;
      }
      set
      {
        if (dynamicTableDataadc != value)
        {
          dynamicTableDataadc = value;
          RaisePropertyChanged("DTableDataADC");
        }
      }
    }
    #endregion dynamic table

    /// <summary>
    /// Raises a change on every set, even when the value is unchanged, unlike the reference-checked
    /// table setters above.
    /// </summary>
    public int Percentage { get { return this._percentage; } set { this._percentage = value; this.RaisePropertyChanged("Percentage"); } }
  }
}
