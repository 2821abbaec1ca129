using System;

namespace AdbHandler
{
    /// <summary>
    /// The Android debug bridge's port forward, through which the Android BLE link reaches the
    /// board.
    /// </summary>
    public static class AdbHandlerInterface
    {
        public static void Start() => throw new NotImplementedException("pending: AdbHandlerInterface");
        public static void Stop() => throw new NotImplementedException("pending: AdbHandlerInterface");
    }
}
