using System.Windows.Controls;

namespace EvKit.Templates
{
    /// <summary>
    /// Interaction logic for Laptop.xaml
    /// </summary>
    public partial class Laptop : UserControl
    {
        /// <summary>
        /// Loads Laptop.xaml; its named elements stay null until InitializeComponent runs.
        /// </summary>
        public Laptop()
        {
            InitializeComponent();
        }
    }
}
