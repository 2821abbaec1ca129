/*
 * Logging contract for app error, system, message and debug output. Only the error and system logs
 * can be cleared and read back as strings. Error entries default to DEBUG severity.
 */
using System;

namespace EvKit.SensorInfrastructure.Interfaces
{
	public interface ILogHelper
    {
        void PrintToAppErrorLog(string classInfo, Exception ex, LogMsgType type = LogMsgType.DEBUG);
        void PrintToAppErrorLog(string err, LogMsgType type = LogMsgType.DEBUG);
        void PrintToSystemLog(string msg, bool appendToPreviousMessage = false);
        void PrintToAppMessageLog(string msg);
        void PrintToDebugLog(string msg);
        void ClearAppErrorLog();
        void ClearSystemLog();
        bool IsLogData();
        string GetAppErrorLogContent();
        string GetSystemLogContent();
    }
    /// <summary>
    /// Severities are numbered 1 to 3, so default(LogMsgType), which is 0, matches no member.
    /// </summary>
    public enum LogMsgType
    {
        INFO = 1,
        ERROR = 2,
        DEBUG = 3
    }

}
