using AbCommons.ViewModels;
using AbDefault;
using AntiLoggerGlobal.Models;

namespace AntiLogger.ViewModel.ViewModels
{
    /// <summary>
    /// The settings page; each change is saved at once. It keeps the threat of the page it was
    /// opened from, to go back to it.
    /// </summary>
    public class SettingsViewModel : BaseViewModel
    {
        public SettingsViewModel()
        {
        }

        public SettingsViewModel(ThreatEntry threat)
        {
            Threat = threat;
        }

        public ThreatEntry Threat { get; }

        public bool ShowSafetyQuery
        {
            get => App.Settings.ShowSafetyQuery;
            set
            {
                App.Settings.ShowSafetyQuery = value;
                App.Settings.Save(AbstractApplication.AppInformation, AbstractApplication.Log);
                OnPropertyChanged();
            }
        }

        public bool ActivatedBackgroundScanner
        {
            get => App.Settings.ActivatedBackgroundScanner;
            set
            {
                App.Settings.ActivatedBackgroundScanner = value;
                App.Settings.Save(AbstractApplication.AppInformation, AbstractApplication.Log);
                OnPropertyChanged();
            }
        }
    }
}
