using System.Windows.Controls;

namespace EvKit.Templates
{
    /// <summary>
    /// Interaction logic for Chip.xaml
    /// </summary>
    public partial class Chip : UserControl
    {
        /// <summary>
        /// Loads Chip.xaml; its named elements stay null until InitializeComponent runs.
        /// </summary>
        public Chip()
        {
            InitializeComponent();
        }
    }
}
