using System.Windows;

namespace EvKit.SensorInfrastructure.NoteHandler
{
    /// <summary>
    /// Note handling
    /// </summary>
    public static class NoteHandler
    {
        /// <summary>
        /// Show question note method.
        /// </summary>
        /// <param name="question">Text string.</param>
        /// <param name="caption">Title string.</param>
        /// <returns></returns>
        public static bool ShowQuestionNote(string question, string caption)
        {
            // A blank question or caption shows no box and is treated as No.
            if (!string.IsNullOrWhiteSpace(question) && !string.IsNullOrWhiteSpace(caption))
                return MessageBox.Show(question, caption, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes ? true : false;

            return false;
        }

        /// <summary>
        /// Show information note.
        /// </summary>
        /// <param name="message">Text string.</param>
        /// <param name="caption">Title string.</param>
        public static void ShowInformationNote(string message, string caption)
        {
            // A blank message or caption shows nothing.
            if (!string.IsNullOrWhiteSpace(message) && !string.IsNullOrWhiteSpace(caption))
                MessageBox.Show(message, caption, MessageBoxButton.OK, MessageBoxImage.Information);
        }

        /// <summary>
        /// Show error note.
        /// </summary>
        /// <param name="message">Text string.</param>
        /// <param name="caption">Title string.</param>
        public static void ShowErrorNote(string message, string caption)
        {
            // A blank message or caption shows nothing, so the error is not displayed.
            if (!string.IsNullOrWhiteSpace(message) && !string.IsNullOrWhiteSpace(caption))
                MessageBox.Show(message, caption, MessageBoxButton.OK, MessageBoxImage.Error);
        }

        /// <summary>
        /// Show custom note.
        /// </summary>
        /// <param name="message">Text string.</param>
        /// <param name="caption">Title string.</param>
        /// <param name="image">Msg box image option.</param>
        /// <param name="buttons">Msg box buttons option.</param>
        public static void ShowCustomNote(string message, string caption, MessageBoxImage image, MessageBoxButton buttons)
        {
            // The image comes before the buttons here, which is the reverse of the MessageBox.Show
            // order used below.
            if (!string.IsNullOrWhiteSpace(message) && !string.IsNullOrWhiteSpace(caption))
                MessageBox.Show(message, caption, buttons, image);
        }
    }
}
