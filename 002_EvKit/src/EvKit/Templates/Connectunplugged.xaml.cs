using System.Windows.Controls;

namespace EvKit.Templates
{
    /// <summary>
    /// Interaction logic for Connectunplugged.xaml
    /// </summary>
    public partial class ConnectUnplugged : UserControl
    {
        /// <summary>
        /// Loads Connectunplugged.xaml; its named elements stay null until InitializeComponent
        /// runs.
        /// </summary>
        public ConnectUnplugged()
        {
            InitializeComponent();
        }
    }
}
