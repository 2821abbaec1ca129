/*
 * Implements IFileHandler with a modal WPF open-file dialog limited to XML files, plus a path
 * existence check. BrowseFile starts in a "Registers" folder beside the executing assembly. It
 * returns the chosen path, or an empty string when the dialog is cancelled or throws, and the
 * exception is logged.
 */
using EvKit.SensorInfrastructure.Interfaces;
using EvKit.SensorInfrastructure.Logger;
using System;
using System.IO;
using System.Reflection;

namespace EvKit.SensorInfrastructure.Helpers
{
    public class FileHandler : IFileHandler
    {
        public string BrowseFile()
        {
            try
            {
                string startPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\Registers";
                Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog()
                {
                    DefaultExt = ".xml",
                    Filter = "XML Files (*.xml)|*.xml",
                    InitialDirectory = startPath
                };

                // ShowDialog returns bool?, and only true counts as a pick. Both false and null
                // fall through to the empty string.
                var result = dlg.ShowDialog();

                if (result == true)
                {
                    string filename = dlg.FileName;
                    return filename;
                }


            }
            catch (Exception ex)
            {
                LogHelper.LogException(ex, "FileHandler", "BrowseFile");
            }

            return string.Empty;
        }

        /// <summary>
        /// Returns true only for a non-blank path where a file exists. Blank paths and missing
        /// files give false.
        /// </summary>
        public bool IsFileExists(string path)
        {
            if (!string.IsNullOrWhiteSpace(path))
                return File.Exists(path);
            return false;
        }
    }
}
