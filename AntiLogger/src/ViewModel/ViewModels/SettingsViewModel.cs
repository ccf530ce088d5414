using System;
using AbCommons.ViewModels;
using AbDefault;
using AntiLogger.Model.Mediator;
using AntiLoggerGlobal.Models;
using WelraLor;

namespace AntiLogger.ViewModel.ViewModels
{
    /// <summary>
    /// The settings page; each change is saved at once. Switching the background scanner on or off
    /// also creates or deletes the autostart entry and starts or stops the tray app and the tracing.
    /// It keeps the threat of the page it was opened from, to go back to it.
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

        /// <summary>The current user's registry entry that starts the program with Windows, in the tray.</summary>
        private static void SetAutostart(bool enabled)
        {
            try
            {
                var entry = AutostartEntryFactory.GetAutostartRegistryEntry(AbstractApplication.AppInformation, AbstractApplication.AppInformation.AppName, Environment.ProcessPath);
                if (enabled)
                {
                    entry.CreateEntry();
                }
                else
                {
                    entry.DeleteEntry();
                }
            }
            catch (Exception e)
            {
                AbstractApplication.Log.Error("Can't change the autostart entry", e);
            }
        }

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
                SetAutostart(value);
                Mediator.Instance.NotifyColleagues(value ? MediatorToken.StartTrayApp : MediatorToken.StopTrayApp);
                Mediator.Instance.NotifyColleagues(value ? MediatorToken.StartTracing : MediatorToken.StopTracing);
                OnPropertyChanged();
            }
        }
    }
}
