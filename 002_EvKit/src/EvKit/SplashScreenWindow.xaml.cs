/*
 * A WPF splash window that shows startup status and swaps its public icon for a confidential one
 * when a JSON file beside the running assembly marks the document that way. The constructor scans
 * the assembly's folder for a file whose name ends with the suffix field, parses it and checks its
 * "doc" value. AddMessage posts status text to the window's UI thread, and LoadComplete ends that
 * thread's dispatcher.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Windows;
using EvKit.SensorInfrastructure.Logger;
using EvKit.SensorInfrastructure.Interfaces;
using Newtonsoft.Json;
using System.Windows.Controls;

namespace EvKit
{
    /// <summary>
    /// Interaction logic for SplashScreenWindow.xaml
    /// </summary>
    public partial class SplashScreenWindow : Window, ISplashScreen
    {
        public SplashScreenWindow()
        {
            //##to get the path where the appication is running
            string fullAppPath = Path.GetDirectoryName(
                                System.Reflection.Assembly.GetExecutingAssembly().Location);
            InitializeComponent();
            
            
            DirectoryInfo local_list_json = new DirectoryInfo(fullAppPath);

            // store files in list
            FileInfo[] local_json_list = local_list_json.GetFiles("*" + rndCloudKey);
            string filecontent = "";
           

            // The loop stops after the first match, so any other matching files are ignored.
            foreach (FileInfo file in local_json_list)
            {
                filecontent = File.ReadAllText(file.FullName);
                FileisFound = true;
                break;
            }

            if (FileisFound)
            {
                try
                {
                    
                    dynamic array = JsonConvert.DeserializeObject(filecontent);
                    
                    if (array.doc != null)
                    {
                        // The match ignores case and accepts a substring, so "Strictly
                        // CONFIDENTIAL" also switches the icons.
                        if (Convert.ToString(array.doc).IndexOf("Confidential", StringComparison.OrdinalIgnoreCase) >= 0)
                            {
                                confidentialIcon.Visibility = Visibility.Visible;
                                publicIcon.Visibility = Visibility.Collapsed;
                            }
                       
                        
                    }
                }
                catch (Exception ex)
                {
                    // Parse or lookup failures are only logged, so the icons stay as they are.
                    LogHelper.Instance.PrintToAppErrorLog(string.Format("SplashScreenWindow: {0}", ex), LogMsgType.ERROR);
                }
                
            }
        }

        public void AddMessage(string message)
        {
            // BeginInvoke queues the update without waiting, so callers on other threads are not
            // blocked.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                UpdateMessageTextBox.Text = message;
            }));
        }

        public void LoadComplete()
        {
            // This stops the window thread's dispatcher, which ends that thread's message loop.
            Dispatcher.InvokeShutdown();
        }
        /// <summary>
        /// Field initializers run before the constructor body, so this suffix is already set when
        /// the folder is scanned.
        /// </summary>
        private string rndCloudKey = "-reader.json";
        private bool FileisFound = false;
    }
}
