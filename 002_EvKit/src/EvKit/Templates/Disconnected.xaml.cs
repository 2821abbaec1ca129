using System.Windows.Controls;

namespace EvKit.Templates
{
    /// <summary>
    /// Interaction logic for Disconnected.xaml
    /// </summary>
    public partial class Disconnected : UserControl
    {
        /// <summary>
        /// Loads Disconnected.xaml; its named elements stay null until InitializeComponent runs.
        /// </summary>
        public Disconnected()
        {
            InitializeComponent();
        }
    }
}
