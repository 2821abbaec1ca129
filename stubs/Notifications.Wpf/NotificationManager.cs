// Stand-in for the Notifications.Wpf library, which is not served here: toast notifications.
// Each shown notification is a small topmost window in the bottom right corner of the work area,
// created on the manager's dispatcher and closed when its expiration time has passed.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

namespace Notifications.Wpf
{
    public enum NotificationType
    {
        Success,
        Error
    }

    /// <summary>A notification's text and kind.</summary>
    public class NotificationContent
    {
        public string Title { get; set; }

        public string Message { get; set; }

        public NotificationType Type { get; set; }
    }

    public class NotificationManager
    {
        private const double ToastWidth = 320;
        private const double ToastHeight = 80;
        private const double Gap = 8;

        // The toasts still open, bottom one first; only touched on the dispatcher thread.
        private static readonly List<Window> openToasts = new List<Window>();

        private readonly Dispatcher dispatcher;

        public NotificationManager(Dispatcher dispatcher)
        {
            this.dispatcher = dispatcher;
        }

        /// <summary>
        /// Shows content (a NotificationContent, or any other content as it is) until
        /// expirationTime has passed (5 seconds when not given). Returns at once.
        /// </summary>
        public void Show(object content, TimeSpan? expirationTime = null)
        {
            TimeSpan expiration = expirationTime ?? TimeSpan.FromSeconds(5);
            dispatcher.BeginInvoke(new Action(() => ShowToast(content, expiration)));
        }

        private void ShowToast(object content, TimeSpan expiration)
        {
            Rect workArea = SystemParameters.WorkArea;
            Window toast = new Window
            {
                Width = ToastWidth,
                Height = ToastHeight,
                WindowStyle = WindowStyle.None,
                ResizeMode = ResizeMode.NoResize,
                Topmost = true,
                ShowInTaskbar = false,
                ShowActivated = false,
                Left = workArea.Right - ToastWidth - Gap,
                Top = workArea.Bottom - (openToasts.Count + 1) * (ToastHeight + Gap),
                Content = content is NotificationContent notification ? Body(notification) : content
            };
            DispatcherTimer timer = new DispatcherTimer(DispatcherPriority.Normal, dispatcher) { Interval = expiration };
            timer.Tick += (s, e) =>
            {
                timer.Stop();
                toast.Close();
            };
            toast.Closed += (s, e) => openToasts.Remove(toast);
            openToasts.Add(toast);
            toast.Show();
            timer.Start();
        }

        private static UIElement Body(NotificationContent notification)
        {
            StackPanel text = new StackPanel { Margin = new Thickness(10) };
            text.Children.Add(new TextBlock { Text = notification.Title, FontWeight = FontWeights.Bold, Foreground = Brushes.White });
            text.Children.Add(new TextBlock { Text = notification.Message, TextWrapping = TextWrapping.Wrap, Foreground = Brushes.White });
            return new Border
            {
                Background = notification.Type == NotificationType.Error ? Brushes.Firebrick : Brushes.SeaGreen,
                Child = text
            };
        }
    }
}
