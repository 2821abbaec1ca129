using System.Windows.Controls;

namespace EvKit.Templates
{
    /// <summary>
    /// Interaction logic for Statusconfiguptodate.xaml
    /// </summary>
    public partial class StatusConfigUpToDate : UserControl
    {
        /// <summary>
        /// Loads Statusconfiguptodate.xaml; its named elements stay null until InitializeComponent
        /// runs.
        /// </summary>
        public StatusConfigUpToDate()
        {
            InitializeComponent();
        }
    }
}
