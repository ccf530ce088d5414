using AbCommons.ViewModels;
using AntiLoggerGlobal.Models;

namespace AntiLogger.ViewModel.ViewModels
{
    /// <summary>The FAQ page; it keeps the threat of the page it was opened from, to go back to it.</summary>
    public class FAQViewModel : BaseViewModel
    {
        public FAQViewModel()
        {
        }

        public FAQViewModel(ThreatEntry threat)
        {
            Threat = threat;
        }

        public ThreatEntry Threat { get; }
    }
}
