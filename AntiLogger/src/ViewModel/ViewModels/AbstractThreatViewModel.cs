using System;
using System.IO;
using System.Windows.Input;
using AbCommons.Commands;
using AbCommons.ViewModels;
using AbDefault;
using AntiLogger.Helper;
using AntiLogger.Model;
using AntiLogger.Model.Mediator;
using AntiLoggerGlobal.Enums;
using AntiLoggerGlobal.Models;
using AntiLoggerNetwork;
using AntiLoggerThreatOperation;

namespace AntiLogger.ViewModel.ViewModels
{
    /// <summary>
    /// What can be done with a threat: block it, ignore it, restore it, or open its page. The
    /// command parameter is the ThreatEntry. A changed Status moves the entry between the lists.
    /// </summary>
    public abstract class AbstractThreatViewModel : BaseViewModel
    {
        protected AbstractThreatViewModel()
        {
            BlockCommand = new RelayCommand(BlockProcess);
            IgnoreCommand = new RelayCommand(IgnoreProcess);
            RestoreCommand = new RelayCommand(RestoreProcess);
            ShowItemCommand = new RelayCommand(entry => Mediator.Instance.NotifyColleagues(MediatorToken.ChangeView, MediatorView.ThreatItem, entry));
        }

        public ICommand BlockCommand { get; }
        public ICommand IgnoreCommand { get; }
        public ICommand RestoreCommand { get; }
        public ICommand ShowItemCommand { get; }

        /// <summary>Asks first when the settings want a safety query; blocks at once otherwise.</summary>
        public virtual void BlockProcess(object obj)
        {
            var entry = (ThreatEntry)obj;
            if (App.Settings.ShowSafetyQuery)
            {
                Mediator.Instance.NotifyColleagues(MediatorToken.ShowSafetyQuery, new SafetyQueryObject
                {
                    Entry = entry,
                    ConfirmCommand = new RelayCommand(o =>
                    {
                        // The query is closed before blocking, whether or not the block then
                        // succeeds.
                        CloseSafetyQuery(o);
                        Block(entry);
                    }),
                    CancelCommand = new RelayCommand(CloseSafetyQuery)
                });
                // Here blocking waits for the confirm command. Cancel leaves the entry and both
                // lists as they are.
                return;
            }
            Block(entry);
        }

        /// <summary>Ignores the threat and proposes its process to the shared whitelist.</summary>
        public virtual void IgnoreProcess(object obj)
        {
            var entry = (ThreatEntry)obj;
            // Status is set before saving, so the stored entry records Ignored.
            entry.Status = ThreatStatus.Ignored;
            new IgnorelistHelper(AbstractApplication.AppInformation, AbstractApplication.Log).Add(entry);
            if (entry.Type == ThreatType.KeyLogger)
            {
                // Only key loggers are proposed, and only by file name, without the folder.
                new NetworkController(AbstractApplication.AppInformation, AbstractApplication.Log).ProposeWhitelistEntry(Path.GetFileName(entry.Path));
            }
            SendCountUpdates();
        }

        /// <summary>Undoes a block (the file gets its name back) or an ignore.</summary>
        public virtual void RestoreProcess(object obj)
        {
            var entry = (ThreatEntry)obj;
            if (entry.Status == ThreatStatus.Blocked)
            {
                // When the file can't be renamed back, the entry stays blocked and both lists stay
                // unchanged.
                if (!ThreatOperation.Restore(entry, AbstractApplication.Log))
                {
                    return;
                }
                new BlocklistHelper(AbstractApplication.AppInformation, AbstractApplication.Log).Remove(entry);
            }
            // Runs for any status. For an entry on neither list the removal saves nothing.
            new IgnorelistHelper(AbstractApplication.AppInformation, AbstractApplication.Log).Remove(entry);
            entry.Status = ThreatStatus.Default;
            SendCountUpdates();
        }

        public virtual void CloseSafetyQuery(object obj)
        {
            Mediator.Instance.NotifyColleagues(MediatorToken.CloseSafetyQuery, obj);
        }

        private void Block(ThreatEntry entry)
        {
            // On failure nothing is stored and the status stays as it was.
            if (!ThreatOperation.Block(entry, AbstractApplication.Log))
            {
                return;
            }
            // The stored BlockedFilename is what Restore later renames back from.
            new BlocklistHelper(AbstractApplication.AppInformation, AbstractApplication.Log).Add(new BlockedEntry(entry)
            {
                Status = ThreatStatus.Blocked,
                BlockDate = DateTime.Now,
                BlockedFilename = ThreatOperation.GetBlockedFilename(entry)
            });
            // An entry is never left on both lists: blocking drops it from the ignore list.
            new IgnorelistHelper(AbstractApplication.AppInformation, AbstractApplication.Log).Remove(entry);
            entry.Status = ThreatStatus.Blocked;
            SendCountUpdates();
        }

        /// <summary>
        /// All three counts are refreshed, since one action can move an entry between lists.
        /// </summary>
        private static void SendCountUpdates()
        {
            Mediator.Instance.NotifyColleagues(MediatorToken.UpdateThreatCount);
            Mediator.Instance.NotifyColleagues(MediatorToken.UpdateIgnoreCount);
            Mediator.Instance.NotifyColleagues(MediatorToken.UpdateBlockCount);
        }
    }
}
