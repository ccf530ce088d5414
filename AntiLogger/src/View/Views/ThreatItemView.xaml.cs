using System.Windows.Controls;

namespace AntiLogger.View.Views
{
    /// <summary>
    /// Interaction logic for ThreatItemView.xaml
    /// </summary>
    public partial class ThreatItemView : UserControl
    {
        public ThreatItemView()
        {
            InitializeComponent();
        }
    }
}
