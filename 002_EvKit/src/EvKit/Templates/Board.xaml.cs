using System.Windows.Controls;

namespace EvKit.Templates
{
    /// <summary>
    /// Interaction logic for Board.xaml
    /// </summary>
    public partial class Board : UserControl
    {
        /// <summary>
        /// Loads Board.xaml; its named elements stay null until InitializeComponent runs.
        /// </summary>
        public Board()
        {
            InitializeComponent();
        }
    }
}
