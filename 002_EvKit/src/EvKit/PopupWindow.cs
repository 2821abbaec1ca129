/*
 * Shows a borderless, always-on-top notice owned by the main window. It has a bold red message and
 * an optional smaller second line on a silver grid. The window never takes focus or input: it is
 * disabled, not activated on show, and hands any activation back to its owner. Its height is 60,
 * or 110 with a sub-message, while its width follows the content.
 */
using System.Windows;
using System.Windows.Media;

namespace EvKit
{
    using System.Windows.Controls;

    public class PopupWindow : Window
    {
        public PopupWindow(MainWindow owner, string message, string subMessage = "")
        {
            Grid PopUpGrid = new Grid();

            PopUpGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto });
            PopUpGrid.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
            PopUpGrid.Background = Brushes.Silver;

            Content = PopUpGrid;

            Label Notification = new Label() { Content = message };
            Notification.FontWeight = FontWeights.Bold;
            Notification.Background = Brushes.Silver;
            Notification.Foreground = Brushes.Red;
            Notification.FontSize = 23;
            Grid.SetRow(Notification, 0);
            Grid.SetColumn(Notification, 0);
            PopUpGrid.Children.Add(Notification);

            // A second Auto row exists only when there is a sub-message. A null subMessage also
            // passes this test and gets an empty label.
            if (subMessage != "")
            {
	            PopUpGrid.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
                Label SubNotification = new Label() { Content = subMessage };
                SubNotification.FontWeight = FontWeights.Bold;
                SubNotification.Background = Brushes.Silver;
                SubNotification.Foreground = Brushes.Red;
                SubNotification.FontSize = 16;
                Grid.SetRow(SubNotification, 1);
                Grid.SetColumn(SubNotification, 0);
                PopUpGrid.Children.Add(SubNotification);
            }
            Owner = owner;
            Width = 410;
            Height = 60;

            if (subMessage != "")
            {
                // This adds room for the second line: 60 + 50 = 110.
                Height += 50;
            }
            WindowStyle = WindowStyle.None;
            ResizeMode = ResizeMode.NoResize;
            // Width follows the content, so the 410 above is only a starting value. Height stays
            // as set.
            SizeToContent = SizeToContent.Width;
            BorderThickness = new Thickness(1);
            Focusable = false;
            ShowActivated = false;
            ShowInTaskbar = false;
            // Disabling the window lets clicks do nothing, so the notice cannot be interacted
            // with.
            IsEnabled = false;
            Topmost = true;
        }

        protected override void OnActivated(System.EventArgs e)
        {
            // If the window is activated anyway, for example by a click, focus goes straight back
            // to the owner, so keyboard input keeps reaching the main window.
            Owner.Activate();
        }
    }
}
