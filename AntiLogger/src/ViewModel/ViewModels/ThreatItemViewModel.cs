using AntiLoggerGlobal.Models;

namespace AntiLogger.ViewModel.ViewModels
{
    /// <summary>The page of one threat, with the threat commands.</summary>
    public class ThreatItemViewModel : AbstractThreatViewModel
    {
        public ThreatItemViewModel(ThreatEntry entry)
        {
            Entry = entry;
        }

        public ThreatEntry Entry { get; }
    }
}
