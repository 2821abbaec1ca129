using System.Windows.Controls;

namespace EvKit.Templates
{
    /// <summary>
    /// Interaction logic for Statuserror.xaml
    /// </summary>
    public partial class StatusError : UserControl
    {
        /// <summary>
        /// Loads Statuserror.xaml; its named elements stay null until InitializeComponent runs.
        /// </summary>
        public StatusError()
        {
            InitializeComponent();
        }
    }
}
