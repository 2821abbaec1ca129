using System.Windows.Controls;

namespace EvKit.Templates
{
    /// <summary>
    /// Interaction logic for Connectplugged.xaml
    /// </summary>
    public partial class ConnectPlugged : UserControl
    {
        /// <summary>
        /// Loads Connectplugged.xaml; its named elements stay null until InitializeComponent runs.
        /// </summary>
        public ConnectPlugged()
        {
            InitializeComponent();
        }
    }
}
