using System.Windows;
using System.Windows.Controls;

namespace AntiLogger.View.Icons
{
    /// <summary>
    /// Interaction logic for BlockIcon.xaml
    /// </summary>
    public partial class BlockIcon : UserControl
    {
        /// <summary>
        /// The icon is drawn entirely in XAML; this class only loads it.
        /// </summary>
        public BlockIcon()
        {
            InitializeComponent();
        }
    }
}
