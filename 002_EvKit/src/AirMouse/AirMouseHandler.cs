using System;
using System.Drawing.Imaging;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Media.Media3D;
using System.Windows.Threading;
using EvKit;

namespace AirMouse
{
    /// <summary>
    /// Moves the cursor image and the balls of the AirMouse view as the board turns. The cursor
    /// goes where the board's nose (x) points: a turn of FullScaleAngle left, right, up or down from
    /// pointing at the screen, or from the stored pose, reaches the canvas edge. The red, green and
    /// blue balls show where the board's x, y and z axes point, seen from the front. Each moves
    /// only while its check box is on.
    /// </summary>
    public class AirMouseHandler
    {
        private const double FullScaleAngle = 30.0;
        private readonly MainWindow mainWindow;
        /// <summary>
        /// Undoes MainWindow's remap of the board's frame (x forward, y left, z up) to the cube's.
        /// </summary>
        private static readonly Quaternion CubeToBoard = new Quaternion(new Vector3D(1, 0, 0), 90) * new Quaternion(new Vector3D(0, 1, 0), -90);

        public AirMouseHandler(MainWindow window)
        {
            mainWindow = window;
            using (MemoryStream stream = new MemoryStream())
            {
                EvKit.Properties.Resources.BlackCursor.Save(stream, ImageFormat.Png);
                stream.Position = 0;
                BitmapImage image = new BitmapImage();
                image.BeginInit();
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.StreamSource = stream;
                image.EndInit();
                image.Freeze();
                mainWindow.ImageCursor.Source = image;
            }
        }

        /// <summary>
        /// Takes the orientation as MainWindow hands it on: until Store, in the cube's frame (the
        /// camera looks along -z, y is up); after it, the turn from the stored pose in the board's
        /// axes. Both are read in the board's frame: x forward, y left, z up.
        /// </summary>
        public void QuaternionEvent(Quaternion q)
        {
            if (mainWindow.storedQuaternion.IsIdentity)
            {
                q = CubeToBoard * q;
            }
            RotateTransform3D rotation = new RotateTransform3D(new QuaternionRotation3D(q));
            Vector3D pointing = rotation.Transform(new Vector3D(1, 0, 0));
            Vector3D[] axes = { rotation.Transform(new Vector3D(1, 0, 0)), rotation.Transform(new Vector3D(0, 1, 0)), rotation.Transform(new Vector3D(0, 0, 1)) };
            double yaw = Math.Atan2(-pointing.Y, pointing.X) * 180.0 / Math.PI;
            double pitch = Math.Atan2(pointing.Z, Math.Sqrt(pointing.X * pointing.X + pointing.Y * pointing.Y)) * 180.0 / Math.PI;

            mainWindow.Dispatcher.Invoke(() =>
            {
                double halfWidth = mainWindow.ImageCanvas.ActualWidth / 2;
                double halfHeight = mainWindow.ImageCanvas.ActualHeight / 2;
                if (mainWindow.CheckBoxShowCursor.IsChecked == true)
                {
                    // The cursor's tip is its top left corner.
                    Canvas.SetLeft(mainWindow.ImageCursor, halfWidth * (1 + Math.Clamp(yaw / FullScaleAngle, -1, 1)));
                    Canvas.SetTop(mainWindow.ImageCursor, halfHeight * (1 - Math.Clamp(pitch / FullScaleAngle, -1, 1)));
                }
                if (mainWindow.CheckBoxShowBalls.IsChecked == true)
                {
                    double radius = 0.8 * Math.Min(halfWidth, halfHeight);
                    FrameworkElement[] balls = { mainWindow.BallRed, mainWindow.BallGreen, mainWindow.BallBlue };
                    for (int i = 0; i < balls.Length; i++)
                    {
                        Canvas.SetLeft(balls[i], halfWidth - radius * axes[i].Y - balls[i].Width / 2);
                        Canvas.SetTop(balls[i], halfHeight - radius * axes[i].Z - balls[i].Height / 2);
                    }
                }
            }, DispatcherPriority.ContextIdle);
        }
    }
}
