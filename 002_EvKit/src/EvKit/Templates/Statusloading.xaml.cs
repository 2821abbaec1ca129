using System.Windows.Controls;

namespace EvKit.Templates
{
    /// <summary>
    /// Interaction logic for Statusloading.xaml
    /// </summary>
    public partial class StatusLoading : UserControl
    {
        /// <summary>
        /// Loads Statusloading.xaml; its named elements stay null until InitializeComponent runs.
        /// </summary>
        public StatusLoading()
        {
            InitializeComponent();
        }
    }
}
