using System;
using System.Runtime.InteropServices;

namespace EvKit
{
	/// <summary>
	/// Joins the GUI process to the console it was started from, so the command-line modes can
	/// write to it, and routes the console's close and Ctrl+C events to a handler.
	/// </summary>
	public static class ConsoleWindow
    {
        public delegate bool ConsoleCtrlHandler(int ctrlType);

        private const int ATTACH_PARENT_PROCESS = -1;

        // Kept here, so the delegate that the kernel calls is not collected.
        private static ConsoleCtrlHandler ctrlHandler;

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool AttachConsole(int dwProcessId);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool AllocConsole();

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool FreeConsole();

        [DllImport("kernel32.dll", EntryPoint = "SetConsoleCtrlHandler", SetLastError = true)]
        private static extern bool NativeSetConsoleCtrlHandler(ConsoleCtrlHandler handler, bool add);

        /// <summary>
        /// Attaches to the parent's console, or opens a new one when there is none.
        /// </summary>
        public static void AttachConsoleWindow()
        {
            if (!AttachConsole(ATTACH_PARENT_PROCESS))
            {
                AllocConsole();
            }
        }

        public static void DetachConsoleWindow()
        {
            FreeConsole();
        }

        public static bool SetConsoleCtrlHandler(ConsoleCtrlHandler handler, bool add)
        {
            ctrlHandler = handler;
            return NativeSetConsoleCtrlHandler(handler, add);
        }
    }
}
