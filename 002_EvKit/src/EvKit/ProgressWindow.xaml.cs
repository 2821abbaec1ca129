using System.Windows;

namespace EvKit
{
    /// <summary>
    /// Interaction logic for ProgressWindow.xaml
    /// </summary>
    public partial class ProgressWindow : Window
    {
        /// <summary>
        /// The XAML declares an empty window, so it opens with no content.
        /// </summary>
        public ProgressWindow()
        {
            InitializeComponent();
        }
    }
}
