using System.Windows.Controls;

namespace AntiLogger.View.Views
{
    /// <summary>
    /// Interaction logic for ThreatsBalloonView.xaml
    /// </summary>
    public partial class ThreatsBalloonView : UserControl
    {
        public ThreatsBalloonView()
        {
            InitializeComponent();
        }
    }
}
