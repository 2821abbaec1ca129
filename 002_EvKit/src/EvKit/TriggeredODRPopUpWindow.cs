/*
 * Builds an owned, borderless, topmost notice with a bold red message and an optional 16-point
 * sub-message in a second grid row. It does not take focus and cannot be clicked. Height starts at
 * 60 and grows by 30 to 90 when a sub-message is present. Width is sized to the content, so the
 * 410 set here is overridden. Unlike PopupWindow, the height is adjusted inside the sub-message
 * branch and grows by 30 rather than 50.
 */
using System.Windows;
using System.Windows.Media;

namespace EvKit
{
    using System.Windows.Controls;

    public class TriggeredODRPopUpWindow : Window
    {
        public TriggeredODRPopUpWindow(
            MainWindow owner, 
            string message, 
            string subMessage = "")
        {
            Grid PopUpGrid = new Grid();

            PopUpGrid.ColumnDefinitions.Add(
                new ColumnDefinition()
                {
                    Width = GridLength.Auto
                }
            );

            PopUpGrid.RowDefinitions.Add(
                new RowDefinition()
                {
                    Height = GridLength.Auto
                }
            );

            Content = PopUpGrid;

            Label Notification = new Label()
            {
                Content = message
            };

            Notification.FontWeight = FontWeights.Bold;
            Notification.Background = Brushes.Silver;
            Notification.Foreground = Brushes.Red;
            Notification.FontSize = 23;
            
            Grid.SetRow(Notification, 0);
            Grid.SetColumn(Notification, 0);

            PopUpGrid.Background = Brushes.Silver;
            PopUpGrid.Children.Add(Notification);

            // These are initial sizes. SizeToContent below replaces the width, but the height
            // stays fixed.
            Width = 410;
            Height = 60;
            // An empty default means one row. A null sub-message still enters this branch.
            if (subMessage != "")
            {
                PopUpGrid.RowDefinitions.Add(
                    new RowDefinition()
                    {
                        Height = GridLength.Auto
                    }
                );
                
                Label SubNotification = new Label()
                {
                    Content = subMessage
                };

                SubNotification.FontWeight = FontWeights.Bold;
                SubNotification.Background = Brushes.Silver;
                SubNotification.Foreground = Brushes.Red;
                SubNotification.FontSize = 16;
                
                Grid.SetRow(SubNotification, 1);
                Grid.SetColumn(SubNotification, 0);
                PopUpGrid.Children.Add(SubNotification);
                // Example: a notice with a sub-message ends up 90 high, with the 16-point line
                // placed under the 23-point one.
                Height += 30;
            }

            Owner = owner;
            WindowStyle = WindowStyle.None;
            ResizeMode = ResizeMode.NoResize;
            // Only the width tracks the labels, so a long message widens the window, while a fixed
            // 90 height can clip tall text.
            SizeToContent = SizeToContent.Width;
            BorderThickness = new Thickness(1);
            Focusable = false;
            ShowActivated = false;
            ShowInTaskbar = false;
            // With the window disabled and not activated on show, input stays with the owner.
            IsEnabled = false;
            Topmost = true;
        }

        protected override void OnActivated(System.EventArgs e)
        {
            // Activation is passed back to the owner so the main window keeps keyboard focus.
            Owner.Activate();
        }
    }
}
