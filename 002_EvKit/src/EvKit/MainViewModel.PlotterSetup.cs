/*
 * Rebuilds the plot series and the channel tables from the stream configuration held in
 * StreamConfigJSON. SetupPlotter first empties every plotter collection, then walks the configured
 * groups and channels. It gives each distinct visible sub channel name one line series, and
 * records per-channel scaling, names and line indexes. The parallel lists filled per group
 * (channel names, channel indexes, sub channel line indexes, hidden positions) share one group
 * index. Other code can use that index to look up all four for the same group.
 */
#pragma warning disable CS0616

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using MathNet.Numerics.IntegralTransforms; //For FFT calculation
using OxyPlot;
using OxyPlot.Series;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics; // For Debug.WriteLine()
using System.Globalization;
using System.Numerics; // For Complex
using System.IO.Ports;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using NCalc;
using Notifications.Wpf;
using Polly;
using PWMTabViews;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using OxyPlot.Axes;
using System.Windows.Controls;
using System.Security.Cryptography;
using System.Windows.Media.Media3D;
using System.Windows.Markup;
using System.Security.RightsManagement;

namespace EvKit
{
    public partial class MainViewModel : INotifyPropertyChanged, IDisposable
    {
        public void SetupPlotter()
        {
            // Everything is cleared first so a repeated call rebuilds from scratch and does not
            // append to the previous layout.
            PlotModel.Series.Clear();

            plotterLines.Clear();
            plotterData.Clear();
            plotterLineData.Clear();
            plotterFFTData.Clear();

            plotterChannelLengths.Clear();
            plotterSIMultipliers.Clear();
            plotterSIOffsets.Clear();

            DChannelList.Clear();

            plotterChannelNames.Clear();
            plotterChannelLineIndexes.Clear();
            plotterSubChannelLineIndexes.Clear();
            hiddenSubChannelLineIndexes.Clear();
            plotterSubChannelDataNames.Clear();

            // The existing table items are passed for disposal before the list is cleared.
            DisposeDynamicDictionaryReferences(DTableData);
            DTableData.Clear();

            // lineIndex and plotterLineIndexOffset advance together, so a sub channel's recorded
            // index matches the position of the series added for it.
            int lineIndex = 0;
            DTableEnable.Clear();
            // Refills the enable list with 200 true entries; the property change notice makes
            // bindings on DTableEnable read it again.
            foreach (bool i in Enumerable.Repeat(true, 200))
            {
                dynamicTableDataEnable.Add(i);
            }
            RaisePropertyChanged("DTableEnable");
            // The visibility handler is detached while every entry is reset to false, so the
            // handler does not fire once per entry; it is attached again afterwards.
            dynamicChannelDataVisible.CollectionChanged -= this.OnDynamicChannelDataVisibleCollectionChangedEvent;
            for (int j = 0; j < dynamicChannelDataVisible.Count; j++)
            {
                dynamicChannelDataVisible[j] = false;
            }
            dynamicChannelDataVisible.CollectionChanged += this.OnDynamicChannelDataVisibleCollectionChangedEvent;

            if (StreamConfigJSON != null)
            {
                if (StreamConfigJSON.channels != null)
                {
                    updatePlotterTitles(true);

                    // plotterChannelIndex counts only channels that end up with a visible sub
                    // channel, across all groups. plotterBoolIndex counts every comma-separated
                    // name within one group, including hidden and duplicate ones.
                    int plotterLineIndexOffset = 0;
                    int plotterChannelIndex = 0;
                    int plotterBoolIndex = 0;
                    int plotterMainChannelIndex = 0;
                    List<dynamic> streamChannelsConfig = new List<dynamic>();
                    // The config is read as groups when its first item is itself an array;
                    // otherwise the flat list is one group. An empty channel list becomes one
                    // empty group.
                    if (StreamConfigJSON.channels.Count > 0 && ((JToken)StreamConfigJSON.channels[0]).Type == JTokenType.Array)
                    {
                        streamChannelsConfig.AddRange(StreamConfigJSON.channels);
                    }
                    else
                    {
                        streamChannelsConfig.Add(StreamConfigJSON.channels);
                    }
                    foreach (dynamic streamChannel in streamChannelsConfig)
                    {
                        List<string> plotterChannelNameList = new List<string>();
                        List<int> plotterChannelLineIndexList = new List<int>();
                        List<int> plotterSubChannelLineIndexList = new List<int>();
                        List<int> hidden_plotterSubChannelLineIndexList = new List<int>();
                        foreach (dynamic channel in streamChannel)
                        {
                            string channelDataAxisString = channel.data;
                            int subChannelLength = 0;
                            List<string> SubChannelList = new List<string>();
                            List<int> SubChannelDataIndexList = new List<int>(); //Indexes for plotter.Series
                            List<int> hidden_plotterSubChannelLineIndexList_local = new List<int>();

                            foreach (string dataIndexName in channelDataAxisString.Split(','))
                            {
                                string trimmedDataIndexName = dataIndexName.Trim();
                                // The untrimmed name is appended for every entry, hidden or not.
                                dataaxisList.Add(dataIndexName);

                                // An empty name, or one starting with "NA" or "N/A", is recorded
                                // by position only and gets no series.
                                if ((trimmedDataIndexName == "" || trimmedDataIndexName.StartsWith("NA")) || trimmedDataIndexName.StartsWith("N/A"))
                                {
                                    hidden_plotterSubChannelLineIndexList_local.Add(plotterBoolIndex);
                                }
                                else
                                {
                                    // Duplicates are checked only within the current channel, so
                                    // the same name in two channels gets two series.
                                    if (!SubChannelList.Contains(trimmedDataIndexName))
                                    {
                                        SubChannelList.Add(dataIndexName.Trim());
                                        subChannelLength += 1;

                                        SubChannelDataIndexList.Add(plotterLineIndexOffset);
                                        plotterLineIndexOffset += 1;


                                        // The group's name list is created when the group's first
                                        // visible name appears, after an empty list for each earlier
                                        // group that had none, so the group number stays the index.
                                        while (plotterSubChannelDataNames.Count < plotterMainChannelIndex + 1)
                                            plotterSubChannelDataNames.Add(new List<string>());
                                        plotterSubChannelDataNames[plotterMainChannelIndex].Add(dataIndexName.Trim());
                                        AddLineSeriesForPlotter(lineIndex);
                                        lineIndex += 1;
                                    }
                                }
                                // The position advances for every name, so hidden positions stay
                                // aligned with the raw comma order of the group.
                                plotterBoolIndex += 1;
                            }
                            hidden_plotterSubChannelLineIndexList.AddRange(hidden_plotterSubChannelLineIndexList_local);
                            // A channel whose names are all hidden or empty adds no data, no table
                            // rows and no channel index.
                            if (SubChannelDataIndexList.Count > 0)
                            {
                                string SI_multiplier = channel.SI_multiplier;
                                double SI_mul = 0d;
                                // The multiplier is an NCalc expression converted with the
                                // invariant culture; an empty string leaves it at 0.
                                if (SI_multiplier != "")
                                {
                                    var e = new NCalc.Expression(SI_multiplier);
                                    var eValu = e.Evaluate();
                                    SI_mul = Convert.ToDouble(eValu, CultureInfo.InvariantCulture);
                                }

                                double SI_off = 0d;
                                // A missing offset leaves it at 0.
                                var SI_offset = channel.SI_offset;
                                if (SI_offset != null)
                                {
                                    SI_off = SI_offset;
                                }

                                
                                string channelName = channel.name;
                                string channelUnit = channel.SI_unit;
                                // An empty name falls back to the running visible-channel count,
                                // for example "Channel_3" for the fourth kept channel.
                                if (channelName == "")
                                {
                                    channelName = string.Format("Channel_{0}", plotterChannelIndex.ToString());
                                }
                                // The dictionary and the three flat lists get the same values in
                                // the same order, so index i in each list refers to the same
                                // channel.
                                Dictionary<string, dynamic> plotterDataDict = new Dictionary<string, dynamic>();
                                plotterDataDict.Add("channel_name", channelName);
                                plotterDataDict.Add("unit", channelUnit);
                                plotterDataDict.Add("length", subChannelLength);
                                plotterChannelLengths.Add(subChannelLength);
                                plotterDataDict.Add("si_multiplier", SI_mul);
                                plotterSIMultipliers.Add(SI_mul);
                                plotterDataDict.Add("si_offset", SI_off);
                                plotterSIOffsets.Add(SI_off);
                                plotterDataDict.Add("sub_channels", SubChannelList);
                                plotterDataDict.Add("sub_channel_line_indexes", SubChannelDataIndexList);
                                plotterData.Add(plotterDataDict);

                                DChannelList.Add(channelName);
                                // These are indexed assignments, so both lists must already hold
                                // an entry at this channel index.
                                DChannelListEnable[plotterChannelIndex] = true;
                                DChannelListVisible[plotterChannelIndex] = true;

                                foreach (string item in SubChannelList)
                                {
                                    // Each row binds its enabled state to its channel's
                                    // DChannelListEnable entry by path and shares the channel's
                                    // dictionary with the other rows of that channel.
                                    DynamicTableDataItem dti = new DynamicTableDataItem(this)
                                    {
                                        ToggleButtonContent = item,
                                        IsEnabledString = String.Format("DChannelListEnable[{0}]", plotterChannelIndex),
                                        PlotterDict = plotterDataDict
                                    };
                                    DTableData.Add(dti);

                                }

                                plotterChannelNameList.Add(channelName);
                                plotterChannelLineIndexList.Add(plotterChannelIndex);
                                plotterSubChannelLineIndexList.AddRange(SubChannelDataIndexList);

                                plotterChannelIndex += 1;
                            }
                        }
                        // One entry per group is added even when the group kept no channel, which
                        // keeps these four lists aligned by group index.
                        plotterChannelNames.Add(plotterChannelNameList.ToArray());
                        plotterChannelLineIndexes.Add(plotterChannelLineIndexList.ToArray());
                        plotterSubChannelLineIndexes.Add(plotterSubChannelLineIndexList.ToArray());
                        hiddenSubChannelLineIndexes.Add(hidden_plotterSubChannelLineIndexList.ToArray());

                        plotterMainChannelIndex += 1;
                        // The position count restarts for each group, so hidden positions are
                        // relative to their own group.
                        plotterBoolIndex = 0;
                    }
                    updatePlotterTitles(false);
                }
                else
                {
                    // With no channels list, only the titles are updated and no series is built.
                    updatePlotterTitles(true);
                }

                // If no visible names were found, one empty series is added so the plot still
                // holds a series.
                if (PlotModel.Series.Count == 0)
                {
                    var Pi2 = new LineSeries()
                    {
                        LineStyle = LineStyle.Solid,
                        StrokeThickness = strokeThickness
                    };
                    PlotModel.Series.Add(Pi2);
                }
            }
        }
    }
}
