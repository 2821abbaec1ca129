using System.Windows.Controls;

namespace EvKit.Templates
{
    /// <summary>
    /// Interaction logic for Packagenotfound.xaml
    /// </summary>
    public partial class PackageNotFound : UserControl
    {
        /// <summary>
        /// Loads Packagenotfound.xaml; its named elements stay null until InitializeComponent runs.
        /// </summary>
        public PackageNotFound()
        {
            InitializeComponent();
        }
    }
}
