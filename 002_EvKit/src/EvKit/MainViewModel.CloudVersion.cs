/*
 * Asks a remote service for the client version requirement and stores the typed result in
 * CloudVersionInfo. The request settings are JSON. At startup they come from the embedded
 * resource. Otherwise they come from the selected config key file, falling back to the embedded
 * resource when that file is missing. The parsed settings go to CallSendHttpRequestAsync with the
 * "client_version" request name. The reply is accepted only when its structure type and version
 * match the expected ones. Failures are logged rather than thrown, so CloudVersionInfo stays null
 * after any failed check.
 */
using EvKit.SensorInfrastructure;
using EvKit.SensorInfrastructure.Interfaces;
using EvKit.SensorInfrastructure.Logger;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using LiveCharts;
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Security.Permissions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media.Effects;
using System.Windows.Threading;
using System.Xml.XPath;
using System.Security.AccessControl;
using OxyPlot.Axes;
using System.Management;
using System.Xaml;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using LiveCharts.Wpf;

namespace EvKit
{
    public partial class MainViewModel : INotifyPropertyChanged, IDisposable
    {
        private async Task CheckGUICloudVersion(bool onStartup = false)
        {
            try
            {
                Stream stream = null;
                string contentFile = string.Empty;
                // Cleared first so that a failed or rejected check leaves null here instead of the
                // previous result.
                CloudVersionInfo = null;
                // Stays empty when the embedded resource is used; the bad-response log then prints
                // "embedded key" in its place.
                string googleCloudKey = string.Empty;
                // At startup the selected key file is not consulted, even if it exists.
                if (onStartup)
                {
                    stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("EvKit.latest-gui-version-check.json");
                    StreamReader reader = new StreamReader(stream);
                    contentFile = reader.ReadToEnd();
                }
                else 
                {
                    if (File.Exists(SelectedConfigKeyPath))
                    {
                        googleCloudKey = SelectedConfigKeyName;
                        contentFile = File.ReadAllText(SelectedConfigKeyPath);
                    }
                    else
                    {
                        stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("EvKit.latest-gui-version-check.json");
                        StreamReader reader = new StreamReader(stream);
                        contentFile = reader.ReadToEnd();
                    }
                }

                dynamic json = JsonConvert.DeserializeObject(contentFile);

                Task<HttpResponseMessage> requestTask = CallSendHttpRequestAsync(json, "client_version");

                // The request is awaited inside the using block, so the response is disposed on
                // every path out of it.
                using (HttpResponseMessage response = await requestTask)
                {
                    if (response != null && response.IsSuccessStatusCode)
                    {
                        string responseContent = await response.Content.ReadAsStringAsync();
                        if (responseContent != null)
                        {
                            dynamic clientVersion = JsonConvert.DeserializeObject(responseContent);
                            // The header fields are checked on the loosely parsed reply before the
                            // strict typed parse. A reply in another structure version is
                            // therefore logged and dropped.
                            if ((clientVersion.structure_type == "client version requirement" && clientVersion.structure_version == Versions.gcp_client_structure_version))
                            {
                                CloudVersionInfo = JsonConvert.DeserializeObject<CloudVersionClass>(responseContent);
                            }
                            else
                            {
                                LogHelper.Instance.PrintToAppErrorLog(string.Format("Error while checking structure type or structure version of Client version {0}", googleCloudKey), LogMsgType.ERROR);
                            }
                        }
                    }
                    else
                    {
                        LogHelper.Instance.PrintToAppErrorLog(string.Format("CheckGUICloudVersion error in response with key {0}", (googleCloudKey != "") ? googleCloudKey : "embedded key"), LogMsgType.ERROR);
                    }
                }

            }
            catch (TimeoutException er)
            {
                LogHelper.Instance.PrintToAppErrorLog("CheckGUICloudVersion TimeoutException", er, LogMsgType.ERROR);
            }
            catch (TaskCanceledException)
            {
            }
            catch (Exception e)
            {
                // Cancellations end the check silently in the handler above. Any other error is
                // logged only while online, so checks made offline don't fill the error log.
                if (InternetConnectionState == INTERNET_CONNECTION_STATE.ONLINE)
                {
                    LogHelper.Instance.PrintToAppErrorLog("Error in CheckGUICloudVersion ", e, LogMsgType.ERROR);
                }

            }
        }
    }
}
