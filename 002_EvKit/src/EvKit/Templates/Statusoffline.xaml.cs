using System.Windows.Controls;

namespace EvKit.Templates
{
    /// <summary>
    /// Interaction logic for StatusOffline.xaml
    /// </summary>
    public partial class StatusOffline : UserControl
    {
        /// <summary>
        /// Loads StatusOffline.xaml; its named elements stay null until InitializeComponent runs.
        /// </summary>
        public StatusOffline()
        {
            InitializeComponent();
        }
    }
}
