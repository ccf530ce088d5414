/*
 * Backs a balloon that lists threats not yet handled: it copies the given entries into an
 * observable collection and drops each entry once the base class has handled a block or ignore for
 * it. OpenAppCommand shows the main window and restores it.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Input;
using AntiLoggerGlobal.Models;
using AbCommons.ViewModels;
using System.Windows;
using AbCommons.Commands;

namespace AntiLogger.ViewModel.ViewModels {
    public class ThreatsBalloonViewModel : AbstractThreatViewModel {
        private ObservableCollection<ThreatEntry> _unhandledThreats;
        public ObservableCollection<ThreatEntry> UnhandledThreats{
            get { return _unhandledThreats; }
            set { SetProperty(ref _unhandledThreats, value); }
        }

        public ICommand OpenAppCommand { get; set; }

        public ThreatsBalloonViewModel(List<ThreatEntry> unhandledEntries) {
            UnhandledThreats = new ObservableCollection<ThreatEntry>();
            foreach (ThreatEntry entry in unhandledEntries) {
                UnhandledThreats.Add(entry); 
            }

            OpenAppCommand = new RelayCommand(OpenApp);
        }

        private void OpenApp(object obj) {
            Application.Current.MainWindow.Show();
            Application.Current.MainWindow.WindowState = WindowState.Normal;
        }

        public override void BlockProcess(object obj) {
            // When the safety query setting is on, the main window is shown first, before the base
            // handling runs.
            if (App.Settings.ShowSafetyQuery)
                OpenApp(null);
            base.BlockProcess(obj);
            // The entry leaves the balloon only after the base call returns, so an exception there
            // leaves it listed.
            UnhandledThreats.Remove((ThreatEntry)obj);
        }

        public override void IgnoreProcess(object obj) {
            base.IgnoreProcess(obj);
            UnhandledThreats.Remove((ThreatEntry)obj);
        }
    }
}
