using System.Windows.Controls;

namespace EvKit.Templates
{
    /// <summary>
    /// Interaction logic for Connected.xaml
    /// </summary>
    public partial class Connected : UserControl
    {
        /// <summary>
        /// Loads Connected.xaml; its named elements stay null until InitializeComponent runs.
        /// </summary>
        public Connected()
        {
            InitializeComponent();
        }
    }
}
