/*
 * Writes timestamped text entries to two log files beside the entry executable, a system log and
 * an application error log, and reads or deletes them on request. Callers reach one shared
 * instance through Instance. Each write method checks the Log_errors setting, takes the lock for
 * its file and passes the text to WriteDataIntoLog, which formats it with FormatLogMessage and
 * appends it. File errors are swallowed, and reads fall back to an empty string.
 */
using EvKit.SensorInfrastructure.Interfaces;
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;

namespace EvKit.SensorInfrastructure.Logger
{
    public class LogHelper : ILogHelper
    {
        /// <summary>
        /// Taken by the system log write, read and clear methods, and by ClearAppErrorLog.
        /// </summary>
        private object _fileSystemLock = new object();
        /// <summary>
        /// Taken by the error log write and read methods.
        /// </summary>
        private object _fileErrorLock = new object();
        /// <summary>
        /// Both paths are fixed when the instance is created, from the entry assembly's folder at
        /// that moment.
        /// </summary>
        private readonly string _errorPath = Path.Combine(GetExecutableDirectory(), "errorlog.txt");
        private readonly string _systemPath = Path.Combine(GetExecutableDirectory(), "log.txt");

        private static ILogHelper _instance;

        public static void LogException(Exception exc, string className, string funcName)
        {
        }

        public static void LogError(string className, string funcName, string error)
        {
        }

        public static string GetExecutableDirectory()
        {
            return Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
        }

        /// <summary>
        /// The first access creates the instance, and later accesses return that same object.
        /// </summary>
        public static ILogHelper Instance
        {
            get
            {
                if (_instance == null) // kontrola, jestli jiz instance existuje, pokud ne, vytvorim ji
                    _instance = new LogHelper();
                return _instance; // osetření proti vytvareni dalsi instance

            }

        }

        /// <summary>
        /// An informational message goes to the application log with the INFO tag.
        /// </summary>
        public void PrintToAppMessageLog(string msg)
        {
            // Informational text goes into the error log file and is told apart only by its
            // "[INFO] " prefix.
            PrintToAppErrorLog(msg, LogMsgType.INFO);
        }

        public void PrintToDebugLog(string msg)
        {
            if (!Properties.Settings.Default.Log_errors) return;
        }
    

        /// <summary>
        /// Because of the Conditional attribute, calls to this method are compiled away unless
        /// DEBUG is defined.
        /// </summary>
        [Conditional("DEBUG")]
        private void PrintToDebug(string msg)
        {
           PrintToSystemLog(msg);
        }

        /// <summary>
        /// When appendToPreviousMessage is true, the text gets no new timestamp header, so it
        /// continues the previous entry.
        /// </summary>
        public void PrintToSystemLog(string data, bool appendToPreviousMessage = false)
        {
            // When the Log_errors setting is off, nothing is written and no file is touched.
            if (!Properties.Settings.Default.Log_errors) return;

            try
            {
                lock (_fileSystemLock)
                {
                    WriteDataIntoLog(_systemPath, data, true, appendToPreviousMessage);
                }
            }
            catch (Exception)
            {

            }

        }

        /// <summary>
        /// A missing file is skipped, and any failure during deletion is ignored.
        /// </summary>
        public void ClearAppErrorLog()
        {
            try
            {
                lock (_fileSystemLock)
                {
                    if (File.Exists(_errorPath))
                    {
                        File.Delete(_errorPath);
                    }
                }
            }
            catch (Exception)
            {

            }


        }

        public void ClearSystemLog()
        {
            try
            {
                lock (_fileSystemLock)
                {
                    if (File.Exists(_systemPath))
                    {
                        File.Delete(_systemPath);
                    }
                }
            }
            catch (Exception)
            {

            }


        }

 

        public void PrintToAppErrorLog(string data, LogMsgType type)
        {
            if (!Properties.Settings.Default.Log_errors) return;

            try
            {
                lock (_fileErrorLock)
                {
                    // Example: data "Sensor lost" with type INFO becomes "[INFO] Sensor lost".
                    string msg = string.Format("[{0}] ",type.ToString()) + data;
                    WriteDataIntoLog(_errorPath, msg);
                }
            }
            catch (Exception)
            {

            }
            
        }

        public void PrintToAppErrorLog(string classInfo, Exception ex, LogMsgType type)
        {
            if (!Properties.Settings.Default.Log_errors) return;

            try
            {
                lock (_fileErrorLock)
                {
                    // The entry has the type tag, the class info, " > " and the message. Next come
                    // the stack trace and an "InnerException" label when a trace exists, then the
                    // inner exception's message and trace when they are present.
                    string msg = string.Format("[{0}] ", type.ToString())
                               + classInfo + " > "
                               + ex.Message + "\r\n"
                               + (ex.StackTrace != null ? ex.StackTrace + "\r\nInnerException\r\n" : string.Empty)
                               + (ex.InnerException != null ? ex.InnerException.Message + "\r\n" : string.Empty)
                               + (ex.InnerException != null && ex.InnerException.StackTrace != null ? ex.InnerException.StackTrace : string.Empty);
                    WriteDataIntoLog(_errorPath, msg);
                }
            }
            catch (Exception)
            {

            }
          
        }

        /// <summary>
        /// A missing or unreadable file counts as empty, because both readers return an empty
        /// string on failure.
        /// </summary>
        public bool IsLogData()
        {
            string content1 = GetSystemLogContent();
            string content2 = GetAppErrorLogContent();

            if (string.IsNullOrEmpty(content1) && string.IsNullOrEmpty(content2))
                return false;
            else
                return true;
        }

        public string GetAppErrorLogContent()
        {
            try
            {
                lock (_fileErrorLock)
                {
                    return GetFileContent(_errorPath);
                }
            }
            catch
            {
                return string.Empty;
            }
        }

        public string GetSystemLogContent()
        {
            try
            {
                lock (_fileSystemLock)
                {
                    return GetFileContent(_systemPath);
                }
            }
            catch
            {
                return string.Empty;
            }
        }

       

        private string getAppInfo()
        {
            try
            {
                string fullName = Assembly.GetExecutingAssembly().FullName.Split(',')[0];
                string version = Assembly.GetExecutingAssembly().FullName.Split(',')[1];
                

                return "Application: " + fullName + " " + version;
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Exceptions, including the one for a missing file, propagate to the caller, which catches
        /// them.
        /// </summary>
        private string GetFileContent(string path)
        {
            if (string.IsNullOrEmpty(path))
                return string.Empty;

            
            using (StreamReader oRead = new StreamReader(path))
            {
                return oRead.ReadToEnd();
            }
        }

        /// <summary>
        /// Example: data "Started" with appendToPreviousMessage false yields a blank line, the
        /// current date and time to milliseconds, a dashed rule and then "Started", each on its own
        /// line.
        /// </summary>
        public static string FormatLogMessage(string data, bool appendToPreviousMessage)
        {
            using (StringWriter sw = new StringWriter())
            {
                if(!appendToPreviousMessage)
                {
                    sw.WriteLine("\n{0:dd/MM/yyy HH:mm:ss.fff}", DateTime.Now);
                    sw.WriteLine("------------------------------------------------------------------------");
                    sw.WriteLine(data);
                }
                else
                {
                    // Continuation text gets no header here, and the WriteLine in WriteDataIntoLog
                    // still ends it with a line break.
                    sw.Write(data);
                }

                return sw.ToString();
            }
        }

        /// <summary>
        /// When append is false, the file is overwritten. Content that is null, empty or only
        /// whitespace is dropped before any file or folder is created.
        /// </summary>
        private void WriteDataIntoLog(string path, string content, bool append = true, bool appendToPreviousMessage = false)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(content) || string.IsNullOrWhiteSpace(path)) return;

                // Creating a missing folder lets the first write succeed in a fresh location.
                if (!Directory.Exists(Path.GetDirectoryName(path)))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(path));
                }

                // The writer is opened and disposed on each call, so the file is not held open
                // between entries.
                using (StreamWriter oWrite = new StreamWriter(path, append))
                {
                    oWrite.WriteLine(FormatLogMessage(content, appendToPreviousMessage));
                }
            }

            catch (Exception)
            {
            }
        }

    }



}
