/*
 * Lets the user pick a configuration key from a list bound to the shared MainViewModel, either as
 * the first selection or to change an existing one. The constructor saves the current key as
 * PreviousConfigKey and, in reconfigure mode, fills labels from the current key and two hash
 * files. The render handler selects and focuses the row for the current key. The OK and Cancel
 * handlers only set flags and close, and Window_Closing reads those flags to restore the saved key
 * or, on first selection, to refuse to close or shut the application down.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;

namespace EvKit
{
    /// <summary>
    /// Interaction logic for ConfigurationSelectionWindow.xaml
    /// </summary>
    public partial class ConfigurationSelectionWindow : Window
    {
        /// <summary>
        /// True when the window is opened to change an existing selection; it decides both the
        /// label setup in the constructor and the closing rules.
        /// </summary>
        private bool ReconfigureMode { get; set; } = false;
        /// <summary>
        /// Set only by the OK and Cancel buttons, so both stay false when the window is closed
        /// another way, such as from the title bar.
        /// </summary>
        private bool OKPressed { get; set; } = false;
        private bool CancelPressed { get; set; } = false;
        public ConfigurationSelectionWindow(MainViewModel mainViewModel, bool reconfigureMode)
        {
            InitializeComponent();
            DataContext = mainViewModel;
            ReconfigureMode = reconfigureMode;
            this.Owner = mainViewModel.myMainWindow;
            MainViewModel vm = (MainViewModel)this.DataContext;
            // Saved before anything changes, so that Window_Closing can put it back when
            // reconfiguration is abandoned.
            vm.PreviousConfigKey = vm.SelectedConfigKey;
            
            if (ReconfigureMode == false)
            {
                this.CurrentProductFamilyGroupBox.Visibility = Visibility.Collapsed;
            }
            else
            {
                if (vm.SelectedConfigKey != null)
                {
                    this.ConfLabelName.Content = vm.SelectedConfigKey.Doc;
                }
                var installationFolder = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                var dciConfigFolder = vm.downloadKeyFileName;
                // Both hash files sit under Configuration/<downloadKeyFileName> beside the running
                // assembly; a missing file leaves its label unchanged.
                var configContentHashFilePath = System.IO.Path.Combine(installationFolder, "Configuration", dciConfigFolder, "CONTENT_HASH_CONFIG.txt");
                var registersContentHashFilePath = System.IO.Path.Combine(installationFolder, "Configuration", dciConfigFolder, "CONTENT_HASH_REGISTERS.txt");
                if (File.Exists(configContentHashFilePath))
                {
                    // Shows the file's last write time followed by its whole text in parentheses.
                    this.ConfLabelUpdated1.Content = string.Format("{0:yyy-MM-dd} ({1})", File.GetLastWriteTime(configContentHashFilePath), File.ReadAllText(configContentHashFilePath));
                }
                if (File.Exists(registersContentHashFilePath))
                {
                    this.ConfLabelUpdated2.Content = string.Format("{0:yyy-MM-dd} ({1})", File.GetLastWriteTime(registersContentHashFilePath), File.ReadAllText(registersContentHashFilePath));
                }
            }
        }

        private void Window_ContentRendered(object sender, EventArgs e)
        {
            this.Topmost = false; //needed in order allow lower windows to be brought to front, e.g. the main window
            this.Activate();
            // When the list has no selection yet, picks the row whose File equals the current
            // key's File, comparing file values rather than object references.
            if (this.DataContext != null && ((MainViewModel)this.DataContext).SelectedConfigKey != null && this.ConfigKeyListView.SelectedItem == null)
            {
                foreach (var item in this.ConfigKeyListView.Items)
                {
                    MainViewModel.ConfigKey configKey = (MainViewModel.ConfigKey)item;
                    if (configKey.File == ((MainViewModel)this.DataContext).SelectedConfigKey.File)
                    {
                        this.ConfigKeyListView.SelectedItem = item;
                        break;
                    }
                }
            }

            if (this.ConfigKeyListView.SelectedIndex >= 0)
            {
                // ContainerFromIndex returns null when the row's container has not been generated,
                // and focusing is then skipped.
                ListViewItem myListViewItem = (ListViewItem)(this.ConfigKeyListView.ItemContainerGenerator.ContainerFromIndex(this.ConfigKeyListView.SelectedIndex));
                myListViewItem?.Focus();
            }
        }

        private void Window_Initialized(object sender, EventArgs e)
        {
            this.Topmost = true; //needed in order to show the ConfigurationSelectionWindow on top of the solution window
        }

        private void ButtonOK_Click(object sender, RoutedEventArgs e)
        {
            OKPressed = true;
            Close();
        }

        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            CancelPressed = true;
            Close();
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {			
            if(ReconfigureMode)
            {	
                // Restores the saved key when no key is selected, when Cancel was pressed, or when
                // neither button was pressed; a null PreviousConfigKey leaves the selection as it
                // is.
                if ((((MainViewModel)this.DataContext).SelectedConfigKey == null || CancelPressed == true || (CancelPressed == false && OKPressed == false)) && ((MainViewModel)this.DataContext).PreviousConfigKey != null)
                {
                    ((MainViewModel)this.DataContext).SelectedConfigKey = ((MainViewModel)this.DataContext).PreviousConfigKey;
                }
            }
            else
            {
                if (((MainViewModel)this.DataContext).SelectedConfigKey == null)
                {
                    // On first selection with no key chosen, OK cancels the close so the window
                    // stays open, and Cancel sets AppClosing before shutting down the whole
                    // application.
                    MessageBoxResult result = System.Windows.MessageBox.Show(this, "You need to select the used product family in order to continue!\nPress OK to continue selection, Cancel to exit the application.", "BRANORIA EVK product family selection", MessageBoxButton.OKCancel, MessageBoxImage.Information, MessageBoxResult.OK);
                    if (result == MessageBoxResult.OK)
                    {
                        e.Cancel = true;
                    }
                    else
                    {
                        ((MainViewModel)this.DataContext).AppClosing = true;
						System.Windows.Application.Current.Shutdown();
                    }
                }
            }
        }
    }
}
