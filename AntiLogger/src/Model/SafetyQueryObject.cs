using System.Windows.Input;
using AntiLoggerGlobal.Models;

namespace AntiLogger.Model
{
    /// <summary>What the safety query asks about: the entry to block, and what confirming and cancelling do.</summary>
    public class SafetyQueryObject
    {
        public ThreatEntry Entry { get; set; }
        public ICommand ConfirmCommand { get; set; }
        public ICommand CancelCommand { get; set; }
    }
}
