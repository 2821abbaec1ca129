using System.Windows.Controls;

namespace EvKit.Templates
{
    /// <summary>
    /// Interaction logic for Statusupdateavailable.xaml
    /// </summary>
    public partial class StatusUpdateAvailable : UserControl
    {
        /// <summary>
        /// Loads Statusupdateavailable.xaml; its named elements stay null until InitializeComponent
        /// runs.
        /// </summary>
        public StatusUpdateAvailable()
        {
            InitializeComponent();
        }
    }
}
