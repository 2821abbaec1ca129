using System;
using System.Windows.Media.Media3D;
using EvKit;

namespace AirMouse
{
    /// <summary>
    /// Moves the cursor image and the balls of the AirMouse view as the board turns.
    /// </summary>
    public class AirMouseHandler
    {
        private readonly MainWindow mainWindow;

        public AirMouseHandler(MainWindow window)
        {
            mainWindow = window;
        }

        public void QuaternionEvent(Quaternion q) => throw new NotImplementedException("pending: AirMouseHandler");
    }
}
