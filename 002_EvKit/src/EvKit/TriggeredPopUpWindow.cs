/*
 * Shows a borderless, topmost notice that either displays a wake-up image or, if no image file
 * exists, shows a bold red text message on silver. An optional sub-message is always added in a
 * second row. The window does not take focus, is disabled, and passes activation back to its
 * owner. Both dimensions are sized to the content, so the 190 or 410 by 60 values act only as
 * starting sizes.
 */
using System.IO;
using System.Windows;
using System.Windows.Media;

namespace EvKit
{
    using System.Windows.Controls;

    public class TriggeredPopUpWindow : Window
    {
        public TriggeredPopUpWindow(
            MainWindow owner, 
            string message, 
            string subMessage = "",
            string wakeupImagePath = "")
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

            Image wakeupImage = new Image();
            ImageBrush wakeupImageBrush = new ImageBrush();

            // File.Exists is false for an empty or null path, so the default argument selects the
            // text branch.
            if (File.Exists(wakeupImagePath))
            {
                ImageSource imageSource = new System.Windows.Media.Imaging.BitmapImage(new System.Uri(wakeupImagePath));
                wakeupImage.Source = imageSource;
                // Transparency is only allowed with WindowStyle.None, which is set further down,
                // before the window can be shown.
                AllowsTransparency = true;
                wakeupImageBrush.ImageSource = wakeupImage.Source;
	            // In the image branch the message label is never added. The image fills row 0 and
	            // is also painted as the window background.
	            PopUpGrid.Children.Add(wakeupImage);
                Background = wakeupImageBrush;
                AllowsTransparency = true;
	            Width = 190;
	            Height = 190;
            }
            else
            {
                // Only the text layout gets the silver grid background. The image layout keeps the
                // image brush visible.
                PopUpGrid.Background = Brushes.Silver;
                PopUpGrid.Children.Add(Notification);

                Width = 410;
                Height = 60;
            }
            // The sub-message is added in both branches. With an image, it appears under the
            // picture in row 1.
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
            }
            Owner = owner;
            WindowStyle = WindowStyle.None;
            ResizeMode = ResizeMode.NoResize;
            // Width and height both follow the content here, unlike the other notices, so an image
            // window takes the bitmap's size plus any sub-message.
            SizeToContent = SizeToContent.WidthAndHeight;
            BorderThickness = new Thickness(1);
            Focusable = false;
            ShowActivated = false;
            ShowInTaskbar = false;
            IsEnabled = false;
            Topmost = true;
        }

        protected override void OnActivated(System.EventArgs e)
        {
            // If the window is activated, for example by a click, focus goes back to the owner so
            // the main window keeps input.
            Owner.Activate();
        }
    }
}
