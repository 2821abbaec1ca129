/*
 * Rebuilds the macro user interface from the JSON files in the stream config directory. It first
 * removes the tabs, menu entries and collections left by an earlier load. It then reads each JSON
 * file, skips files with the wrong structure type or an unsupported structure version, and sorts
 * each remaining file by its widget string into a tab, menu, button or radio entry. Tabs are added
 * to the document pane at once. Menu, button and radio entries are grouped by column header in
 * local dictionaries and only turned into menu items or table rows after every file has been read.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Globalization;
using System.Collections.ObjectModel;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using Newtonsoft.Json;
using Xceed.Wpf.AvalonDock.Layout;
using EvKit.SensorInfrastructure.Interfaces;
using EvKit.SensorInfrastructure.Logger;

namespace EvKit
{
    public partial class MainViewModel : INotifyPropertyChanged, IDisposable
    {
      /// <summary>
      /// Clears all output collections before repopulating them, so a repeat call starts from empty
      /// lookups instead of adding to the results of a previous load.
      /// </summary>
      private void ReadDraleNexDataModel()
        {
            // Matching items are collected here and removed in a second loop, because a collection
            // cannot be changed while it is being enumerated.
            List<MenuItem> menuItemsToDelete = new List<MenuItem>();
            foreach (MenuItem item in myMainWindow.MainMenu.Items)
            {
                // The lowercased header is checked against currentHeaderItem. Top-level items not
                // found there are treated as macro menus from an earlier load and are removed.
                if (!currentHeaderItem.Contains(item.Header.ToString().ToLower()))
                {
                    menuItemsToDelete.Add(item);
                }
            }
            foreach (MenuItem item in menuItemsToDelete)
            {
                // The submenu entries are cleared before the top-level item itself is detached.
                item.Items.Clear();
                myMainWindow.MainMenu.Items.Remove(item);
            }

            // Each tab from the previous load has its content released, is closed, and is removed
            // from the pane. The list itself is emptied after this loop.
            foreach (LayoutAnchorable data in MacroTabListHeader)
            {
                data.Content = null;
                data.Close();
                myMainWindow.mainLayoutDocumentPane.Children.Remove(data);
            }
            
            dataModelMenuDict.Clear();
            MacroTabListHeader.Clear();
            buttonModelMenuDict.Clear();
            radioButtonDic.Clear();
            MacroDataControl.Clear();
            // The rows are disposed before the Clear call, while they are still reachable through
            // the collection.
            DisposeDynamicDictionaryReferences(DTableMacroContent);
            DTableMacroContent.Clear();

            // If this directory does not exist, nothing is rebuilt and the visibility flag at the
            // end becomes false.
            DirectoryInfo dir = new DirectoryInfo(Path.Combine(projectDirectory, configFolderName, downloadKeyFileName, StreamConfDir));
            if (dir.Exists)
            {
                FileInfo[] jsonFiles = dir.GetFiles("*.json");
                // These are keyed by column header. Each value lists the group names in the order
                // the files were read, and later becomes one menu or table row.
                Dictionary<string, List<string>> tabMenuGroupList = new Dictionary<string, List<string>>();
                Dictionary<string, List<string>> buttonMenuGroupList = new Dictionary<string, List<string>>();
                Dictionary<string, List<string>> radioMenuGroupList = new Dictionary<string, List<string>>();
                List<string> tabMenuGroupItems = new List<string>();
                List<string> buttonMenuGroupItems = new List<string>();
                List<string> radioMenuGroupItems = new List<string>();

                foreach (FileInfo jsonFilePath in jsonFiles)
                {
                    try
                    {
                        // A locked file is skipped without logging.
                        if (IsFileLocked(jsonFilePath.FullName))
                            continue;
                        dynamic macro_element = JsonConvert.DeserializeObject(File.ReadAllText(jsonFilePath.FullName));
                        double macro_structure_version = 0;
                        // The version is parsed with the invariant culture, so "1.2" gives 1.2
                        // under any locale. A missing or unparsable value leaves it at 0, which
                        // then has to appear in the supported list.
                        double.TryParse((string)macro_element.structure_version, NumberStyles.Any, CultureInfo.InvariantCulture, out macro_structure_version);

                        // A file whose structure_type is absent or differs from
                        // macro_structure_type is skipped without logging.
                        if (macro_element.structure_type == null || macro_element.structure_type != macro_structure_type)
                            continue;

                        if (!Versions.supported_macro_structure_versions.Contains(macro_structure_version))
                        {
                            LogHelper.Instance.PrintToAppErrorLog($"Macro json structure version {jsonFilePath.Name} is not supported ", LogMsgType.ERROR);
                            continue;
                        }
                        string schema_state = macro_element.schema_state;
                        if (macro_element.widget != null)
                        {
                            string widget_value = macro_element.widget;
                            // The widget string has the form type/header/group. For example,
                            // "menu/Tools/Calibrate" gives type "menu", header "Tools" and group
                            // "Calibrate". A string without a slash makes the index below throw,
                            // and the outer catch logs that file.
                            string[] widget_info = widget_value.Split('/');
                            string widget_type = widget_info[0];
                            string col_header_name = widget_info[1];
                            dynamic column_header_view = macro_element.view;
                            if (column_header_view != null && widget_type == "tab")
                            {
                                string img_file = column_header_view.background;
                                System.Windows.Controls.Image macroHeaderBitmap = new System.Windows.Controls.Image();
                                // The background image path is resolved in the same config
                                // directory. If it is empty or the file is missing, the tab gets
                                // an Image with no source.
                                if (img_file != null && img_file != "")
                                {
                                    if (File.Exists(Path.Combine(projectDirectory, configFolderName, downloadKeyFileName, StreamConfDir, img_file)))
                                    {
                                        using (var fileStream = File.OpenRead(Path.Combine(projectDirectory, configFolderName, downloadKeyFileName, StreamConfDir, img_file)))
                                        {
                                            var bitmapMacroImage = new BitmapImage();
                                            bitmapMacroImage.BeginInit();
                                            bitmapMacroImage.StreamSource = fileStream;
                                            // OnLoad makes EndInit read the whole stream, so the
                                            // bitmap stays usable after the using block disposes
                                            // the file stream.
                                            bitmapMacroImage.CacheOption = BitmapCacheOption.OnLoad;
                                            bitmapMacroImage.EndInit();
                                            macroHeaderBitmap.Source = bitmapMacroImage;
                                        }
                                    }
                                }
                                // The tab's title is the column header and its tooltip is the
                                // file's doc text.
                                LayoutAnchorable macroTab = new LayoutAnchorable { Title = col_header_name, Content = macroHeaderBitmap, ToolTip = macro_element.doc, CanHide = false };
                                MacroTabListHeader.Add(macroTab);
                                myMainWindow.mainLayoutDocumentPane.Children.Add(macroTab);
                            }
                            else if (widget_type == "menu")
                            {
                                // This inner catch handles a missing group part or a duplicate
                                // group name, since Dictionary.Add throws on an existing key.
                                // Because the Add runs first, a duplicate is logged and is not
                                // added to the header grouping.
                                try
                                {
                                    string menu_group = widget_info[2];
                                    dataModelMenuDict.Add(menu_group, new string[] { jsonFilePath.FullName, macro_element.doc });
                                    // Appends to the header's existing list, or starts a new one
                                    // on first sight. The write-back stores the same list
                                    // reference again.
                                    if (tabMenuGroupList.ContainsKey(col_header_name))
                                    {
                                        tabMenuGroupItems = tabMenuGroupList[col_header_name];
                                        tabMenuGroupItems.Add(menu_group);
                                        tabMenuGroupList[col_header_name] = tabMenuGroupItems;
                                    }
                                    else
                                    {
                                        tabMenuGroupItems = new List<string>();
                                        tabMenuGroupItems.Add(menu_group);
                                        tabMenuGroupList.Add(col_header_name, tabMenuGroupItems);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    LogHelper.Instance.PrintToAppErrorLog($"MainViewModel::readDraleNexDatamodel: {ex}", LogMsgType.ERROR);
                                }
                            }
                            else if (widget_type == "button")
                            {
                                // This branch has no inner catch. A duplicate or missing button
                                // group is caught by the outer handler, which logs it with the
                                // file name.
                                string button_group = widget_info[2];
                                buttonModelMenuDict.Add(button_group, new string[] { jsonFilePath.FullName, macro_element.doc });
                                if (buttonMenuGroupList.ContainsKey(col_header_name))
                                {
                                    buttonMenuGroupItems = buttonMenuGroupList[col_header_name];
                                    buttonMenuGroupItems.Add(button_group);
                                    buttonMenuGroupList[col_header_name] = buttonMenuGroupItems;
                                }
                                else
                                {
                                    buttonMenuGroupItems = new List<string>();
                                    buttonMenuGroupItems.Add(button_group);
                                    buttonMenuGroupList.Add(col_header_name, buttonMenuGroupItems);
                                }
                            }
                            else if (widget_type == "radio")
                            {
                                // A trailing underscore marks the default-selected radio option.
                                // For example, "Fast_" is stored in radioButtonDic as "Fast",
                                // while the grouping list keeps "Fast_" so the checked state can
                                // be recovered below.
                                string radio_group = widget_info[2];
                                radioButtonDic.Add(radio_group.TrimEnd('_'), new string[] { jsonFilePath.FullName, macro_element.doc });
                                if (radioMenuGroupList.ContainsKey(col_header_name))
                                {
                                    radioMenuGroupItems = radioMenuGroupList[col_header_name];
                                    radioMenuGroupItems.Add(radio_group);
                                    radioMenuGroupList[col_header_name] = radioMenuGroupItems;
                                }
                                else
                                {
                                    radioMenuGroupItems = new List<string>();
                                    radioMenuGroupItems.Add(radio_group);
                                    radioMenuGroupList.Add(col_header_name, radioMenuGroupItems);
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        LogHelper.Instance.PrintToAppErrorLog("DraleNex Data Model parsing error at fileName " + jsonFilePath.Name, ex, LogMsgType.ERROR);
                    }
                }

                // The index is fixed before the loop, so every header menu is inserted before the
                // item that was last at that point. For example, with 3 items each insert goes to
                // position 2, and later headers end up ahead of earlier ones.
                int viewInsertIndex = myMainWindow.MainMenu.Items.Count;
                foreach (KeyValuePair<string, List<string>> column_header in tabMenuGroupList)
                {
                    MenuItem masterMenuItem = new MenuItem() { Header = column_header.Key };
                    foreach (string menu_group in column_header.Value)
                    {
                        MenuItem menuItem = new MenuItem()
                        {
                            Header = menu_group,
                            ToolTip = dataModelMenuDict[menu_group][1]
                        };
                        masterMenuItem.Items.Add(menuItem);
                    }
                    // The handler is attached to the header item only. Clicks on its subitems are
                    // routed events that bubble up to it.
                    masterMenuItem.Click += dataModelMenuItem_Click;
                    myMainWindow.MainMenu.Items.Insert((viewInsertIndex - 1), masterMenuItem);
                }

                foreach (KeyValuePair<string, List<string>> column_header in buttonMenuGroupList)
                {
                    // A fresh collection is created for each header, so each table row owns its
                    // own item list. After the loops, MacroDataControl refers to the last group
                    // built.
                    MacroDataControl = new ObservableCollection<MacroData>();
                    foreach (string button_group in column_header.Value)
                    {
                        MacroDataControl.Add(new MacroData(this) { MacroButtonContent = button_group, doc = buttonModelMenuDict[button_group][1] });
                    }
                    DTableMacroContent.Add(new DynamicTableDataItem(this) { macroGroup = column_header.Key, MacroItems = MacroDataControl });
                }

                foreach (KeyValuePair<string, List<string>> column_header in radioMenuGroupList)
                {
                    MacroDataControl = new ObservableCollection<MacroData>();
                    foreach (string radio_group in column_header.Value)
                    {
                        // The display name and doc lookup use the trimmed name, and IsRadioChecked
                        // is true only for the entry whose raw name ends with an underscore.
                        MacroDataControl.Add(new MacroData(this) { GroupName = column_header.Key, RadioButtonContent = radio_group.TrimEnd('_'), IsRadioChecked = radio_group.ToString().EndsWith("_"), doc = radioButtonDic[radio_group.ToString().TrimEnd('_')][1] });
                    }
                    DTableMacroContent.Add(new DynamicTableDataItem(this) { macroGroup = column_header.Key, MacroItemsRadio = MacroDataControl });
                }
            }
            // The flag is true as soon as at least one button or radio row was built.
            isMacroButtonRadioVisible = DTableMacroContent.Count > 0 ? true : false;
        }
    }
}
