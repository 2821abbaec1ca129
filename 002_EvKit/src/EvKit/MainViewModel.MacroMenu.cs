/*
 * Turns a clicked macro menu item, macro button or radio button into a running macro. Each handler
 * looks up the control's text in a dictionary of JSON file paths and calls
 * startMacroExecution(false). It then parses the first path with Newtonsoft.Json into a dynamic
 * object and passes that to startMacroExecution(true, ...). Exceptions inside the try blocks are
 * written to the application error log.
 */
using EvKit.SensorInfrastructure.Logger;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;

namespace EvKit
{
    // MenuBar
    public partial class MainViewModel
    {
        // Macro menuItem click 이벤트
        public void MacroButtonRadio_Click(string header, string commandType)
        {
            try
            {
                string[] jsonFile = null;
                // Any commandType other than exactly "button" (case-sensitive) selects the
                // radio-button dictionary; a null commandType throws and is logged by the catch.
                if(commandType.Equals("button"))
                {
                    buttonModelMenuDict.TryGetValue(header, out var jsonFiles);
                    jsonFile = jsonFiles;
                }
                else
                {
                    radioButtonDic.TryGetValue(header, out var jsonFiles);
                    jsonFile = jsonFiles;

                }
                
                if (jsonFile != null)
                {
                    // startMacroExecution(false) runs before the file is read, so it takes effect
                    // even when reading or parsing then fails.
                    startMacroExecution(false);
                    // Only the first path in the array is used; an empty array throws and ends up
                    // in the catch.
                    dynamic jsonFileData = JsonConvert.DeserializeObject(File.ReadAllText(jsonFile[0]));

                    if (jsonFileData != null)
                    {
                        // The header goes in as the fourth argument with a null menu item, unlike
                        // dataModelMenuItem_Click, which passes its MenuItem.
                        startMacroExecution(true, jsonFileData, null, header);
                    }
                }
                else
                {
                    LogHelper.Instance.PrintToAppErrorLog(
                         $"MainViewModel::MacroButtonRadio_Click jsonFileData is null");
                }

            }
            catch (Exception ex)
            {
                LogHelper.Instance.PrintToAppErrorLog(
                        $"MainViewModel::MacroButtonRadio_Click: {ex}");
            }

        }

        private void rb_Checked(object sender, RoutedEventArgs e)
        {
            // These casts sit outside the try, so a source that is not a RadioButton or Content
            // that is not a string throws to the caller unlogged.
            var rb = (RadioButton)e.OriginalSource;
            string s = (string)rb.Content;

            try
            {
                radioButtonDic.TryGetValue(s, out var jsonFiles);
                if (jsonFiles != null)
                {
                    startMacroExecution(false);
                    dynamic jsonFileData = JsonConvert.DeserializeObject(File.ReadAllText(jsonFiles[0]));

                    if (jsonFileData != null)
                    {
                        startMacroExecution(true, jsonFileData, null, s);
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Instance.PrintToAppErrorLog(
                        $"MainViewModel::rb_Checked: {ex}");
            }

        }

        public void dataModelMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // This call comes before the connection and ready checks, so a click while
            // disconnected or not ready still reaches it.
            startMacroExecution(false);
            if (IsConnected == false)
            {
                ShowSystemMessageBox(ErrorMessageNoConnection, "Notification", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            else if(EVKReady == false)
            {
                ShowSystemMessageBox(ErrorMessageNotInEVKReady, "Notification", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
            else
            {
                var menuItem = (MenuItem)e.OriginalSource;
                string header = menuItem.Header.ToString();

                try
                {
                    dataModelMenuDict.TryGetValue(header, out var jsonFiles);
                    if (jsonFiles != null)
                    {
                        dynamic jsonFileData = JsonConvert.DeserializeObject(File.ReadAllText(jsonFiles[0]));

                        if (jsonFileData != null)
                        {
                            LogHelper.Instance.PrintToSystemLog($"Macro execution: {menuItem.Header}");
                            // The MenuItem itself is passed and no header string, the reverse of
                            // the button and radio paths.
                            startMacroExecution(true, jsonFileData, menuItem);
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogHelper.Instance.PrintToAppErrorLog(
                        $"MainViewModel::dataModelMenuItem_Click: {ex}");
                }
            }
        }
    }
}
