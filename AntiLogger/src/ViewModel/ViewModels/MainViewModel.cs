/*
 * Keeps three bindable lists of scan results (unhandled threats, ignored entries and blocked
 * entries) and keeps their counts, count labels and empty-list visibility in step with them. Work
 * reaches it in two ways: mediator tokens registered in the constructor, and the callbacks handed
 * to the ScanController (FoundEntry, UpdateProgress, FinishScan, FinishSingleScan). During a full
 * scan each found entry goes through ThreatFound, which sorts it into a list by status;
 * ScanFinished then merges the stored ignore and block lists into the views, updates visibility
 * and counts, and asks AddEmptyThreat for a placeholder row. Later status changes on any
 * subscribed entry go from ThreatEntry_PropertyChanged to UpdateLists, which takes the path out of
 * every list and puts the entry back by its new status. Most collection edits go through the
 * dispatcher captured at construction, and the class also keeps a view-history stack and drives
 * the taskbar progress and flashing.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Threading;
using TorroVia.Core.Enums;
using TorroVia.Core.Interfaces;
using AntiLogger.Helper;
using AntiLogger.Model;
using AntiLogger.Model.Mediator;
using AntiLogger.View;
using AntiLoggerGlobal.Enums;
using AntiLoggerGlobal.Helper;
using AntiLoggerGlobal.Models;
using AntiLoggerScanner;
using AntiLoggerThreatOperation;
using AbCommons.Helper;
using AbCommons.ViewModels;
using AbLanguage;
using AbLog.Commons.Interfaces;
using AbDefault;

namespace AntiLogger.ViewModel.ViewModels
{
    /// <summary>
    /// Every bindable property here goes through BaseViewModel.SetProperty. The constructor
    /// captures the current thread's dispatcher and reads Application.Current resources, so it has
    /// to run on the UI thread for the later Invoke calls to reach the bound collections.
    /// </summary>
    public class MainViewModel : BaseViewModel
    {
        #region Private fields
        /// <summary>
        /// The constructor captures this once. Scanner callbacks and mediator handlers marshal
        /// collection and visibility changes through its Invoke, so the bound ObservableCollections
        /// are changed on the thread that created them.
        /// </summary>
        private readonly Dispatcher _dispatcher;
        private readonly IMediator _mediator;

        /// <summary>
        /// Created as the last step of the constructor, after the mediator registrations and list
        /// loading. Its four callbacks point back into this class, so scan results arrive through
        /// ThreatFound, ScanProgress, ScanFinished and SingleScanFinished.
        /// </summary>
        private readonly ScanController _scanController;
        private readonly HintHelper _hintHelper;
        private readonly IgnorelistHelper _ignorelistHelper;
        private readonly BlocklistHelper _blocklistHelper;
        /// <summary>
        /// Loaded once in the constructor, with null replaced by an empty list, and never reloaded
        /// here. ScanFinished merges this snapshot into the view, while SingleScanFinished reads
        /// the helper afresh instead.
        /// </summary>
        private readonly List<BlockedEntry> _blockList;
        /// <summary>
        /// Reloaded at the start of each full scan in ScanThreats, so ThreatFound checks new
        /// entries against the stored ignore list as it is at that moment.
        /// </summary>
        private List<ThreatEntry> _ignoreList;
        /// <summary>
        /// Each source wraps one of the observable collections below and groups it by the entry's
        /// Type property. The public ICollectionView properties expose their views.
        /// </summary>
        private readonly CollectionViewSource _threatCollectionSource = new CollectionViewSource();
        private readonly CollectionViewSource _blockedCollectionSource = new CollectionViewSource();
        private readonly CollectionViewSource _ignoredCollectionSource = new CollectionViewSource();
        /// <summary>
        /// Besides real entries, this can hold placeholder rows with status NoExtensionPresent that
        /// AddEmptyThreat adds. UpdateThreatCount and ClearEmptyThreats look for those rows by that
        /// status.
        /// </summary>
        private readonly ObservableCollection<ThreatEntry> _threatCollection = new ObservableCollection<ThreatEntry>();
        private readonly ObservableCollection<BlockedEntry> _blockedCollection = new ObservableCollection<BlockedEntry>();
        private readonly ObservableCollection<ThreatEntry> _ignoredCollection = new ObservableCollection<ThreatEntry>();
        #endregion

        #region Backing fields for properties
        private SafetyQueryObject _safetyQuery;
        private NotificationHelper _notificationHelper;
        private string _animationPath;
        private string _hintMessage;
        /// <summary>
        /// A fraction for the taskbar: SetTaskbarProgress divides the scanner's percent by 100,
        /// while Progress below keeps the raw percent.
        /// </summary>
        private double _taskbarProgress;
        private int _progress;
        private int _threatCount;
        private int _ignoreCount;
        private int _blockedCount;
        private string _threatCountLabel;
        private string _blockedCountLabel;
        private string _ignoredCountLabel;
        private Visibility _emptyThreatListVisibility;
        private Visibility _emptyBlockedListVisibility;
        private Visibility _emptyIgnoredListVisibility;
        #endregion
        #region Public Properties

        /// <summary>
        /// Raised only by ChangeView, and only when the argument really is a MediatorView.
        /// </summary>
        public event ViewChanged ViewChanged;
        /// <summary>
        /// Starts as [Threatlist]. ChangeView appends to the end and ChangeToLastView removes from
        /// the end, so Last is always the view currently shown.
        /// </summary>
        public LinkedList<MediatorView> ViewHistory { get; set; }

        public ThreatEntry SelectedThreat => null; 
       
        /// <summary>
        /// Set once in the constructor to Assets\Animations\loading.json under the application
        /// path.
        /// </summary>
        public string AnimationPath 
        { 
            get => _animationPath;
            set => SetProperty(ref _animationPath, value); 
        }
        
        public string ThreatCountLabel
        {
            get => _threatCountLabel;
            set => SetProperty(ref _threatCountLabel, value);
        }

        public string BlockedCountLabel
        {
            get => _blockedCountLabel;
            set => SetProperty(ref _blockedCountLabel, value);
        }

        public string IgnoredCountLabel
        {
            get => _ignoredCountLabel;
            set => SetProperty(ref _ignoredCountLabel, value);
        }

        public string HintMessage
        {
            get => _hintMessage;
            set => SetProperty(ref _hintMessage, value);
        }

        public ICollectionView ThreatCollection => _threatCollectionSource.View;
        public ICollectionView IgnoredCollection => _ignoredCollectionSource.View;
        public ICollectionView BlockedCollection => _blockedCollectionSource.View;
        
        /// <summary>
        /// The setter also rebuilds the label: the localized resource string is used as a format
        /// string with the count as argument {0}. The resource key must resolve to a string,
        /// because string.Format rejects a null format.
        /// </summary>
        public int ThreatCount
        {
            get => _threatCount;
            set
            {
                SetProperty(ref _threatCount, value);
                ThreatCountLabel = string.Format(Application.Current.Resources["AntiLogger.ListNavigation.Category.Unhandled"] as string, ThreatCount);
            }
        }
        
        /// <summary>
        /// Like ThreatCount, this setter rebuilds IgnoredCountLabel from its localized format
        /// string on every assignment.
        /// </summary>
        public int IgnoreCount
        {
            get => _ignoreCount;
            set
            {
                SetProperty(ref _ignoreCount, value);
                IgnoredCountLabel = string.Format(Application.Current.Resources["AntiLogger.ListNavigation.Category.Ignored"] as string, IgnoreCount);
            }
        }

        /// <summary>
        /// Like ThreatCount, this setter rebuilds BlockedCountLabel from its localized format
        /// string on every assignment.
        /// </summary>
        public int BlockedCount
        {
            get => _blockedCount;
            set
            {
                SetProperty(ref _blockedCount, value);
                BlockedCountLabel = string.Format(Application.Current.Resources["AntiLogger.ListNavigation.Category.Blocked"] as string, BlockedCount);
            }
        }

        public double TaskbarProgress
        {
            get { return _taskbarProgress; }
            set { SetProperty(ref _taskbarProgress, value); }
        }

        public int Progress
        {
            get { return _progress; }
            set { SetProperty(ref _progress, value); }
        }

        public SafetyQueryObject SafetyQuery
        {
            get { return _safetyQuery; }
            set { SetProperty(ref _safetyQuery, value); }
        }

        public Visibility EmptyThreatListVisibility
        {
            get => _emptyThreatListVisibility;
            set => SetProperty(ref _emptyThreatListVisibility, value);
        }
        public Visibility EmptyBlockedListVisibility
        {
            get => _emptyBlockedListVisibility;
            set => SetProperty(ref _emptyBlockedListVisibility, value);
        }
        public Visibility EmptyIgnoredListVisibility
        {
            get => _emptyIgnoredListVisibility;
            set => SetProperty(ref _emptyIgnoredListVisibility, value);
        }
        #endregion

        /// <summary>
        /// The order matters. The collection handlers are attached before any entry is added, both
        /// lists are loaded before the scanner exists, and the scanner is created last, once every
        /// target of its callbacks is ready.
        /// </summary>
        public MainViewModel()
        {
            // On a language switch, LanguageChanged re-fetches each entry's information and
            // rebuilds the labels.
            AbstractApplication.Language.LanguageChanged += LanguageChanged;
            _dispatcher = Dispatcher.CurrentDispatcher;
            _ignorelistHelper = new IgnorelistHelper(AbstractApplication.AppInformation, AbstractApplication.Log);
            _blocklistHelper = new BlocklistHelper(AbstractApplication.AppInformation, AbstractApplication.Log);

            _notificationHelper = new NotificationHelper(AbstractApplication.Log, AbstractApplication.AppInformation);

            AnimationPath = Path.Combine(ApplicationPathHelper.GetApplicationPath(), "Assets\\Animations\\loading.json");

            // Attached before the first Add, so every later change to any of the three lists
            // updates its empty-list visibility.
            _threatCollection.CollectionChanged += ThreatListChanged;
            _ignoredCollection.CollectionChanged += IgnoredListChanged;
            _blockedCollection.CollectionChanged += BlockedListChanged;

            // All empty-state hints start hidden so nothing shows before a scan. ScanFinished and
            // the collection-changed handlers show them later when a list stays or becomes empty.
            EmptyThreatListVisibility = Visibility.Collapsed;
            EmptyBlockedListVisibility = Visibility.Collapsed;
            EmptyIgnoredListVisibility = Visibility.Collapsed;

            // Assigning the counts also runs their setters, which build the three labels.
            ThreatCount = 0;
            BlockedCount = 0;
            IgnoreCount = 0;

            ThreatCountLabel = string.Format(Application.Current.Resources["AntiLogger.ListNavigation.Category.Unhandled"] as string, ThreatCount);
            BlockedCountLabel = string.Format(Application.Current.Resources["AntiLogger.ListNavigation.Category.Blocked"] as string, BlockedCount);
            IgnoredCountLabel = string.Format(Application.Current.Resources["AntiLogger.ListNavigation.Category.Ignored"] as string, IgnoreCount);

            // Five localized hints. TryFindResource returns null for a missing key, so the list
            // can contain nulls.
            var hints = new List<string>()
            {
                (string)Application.Current.TryFindResource("AntiLogger.Scan.Hint.1"),
                (string)Application.Current.TryFindResource("AntiLogger.Scan.Hint.2"),
                (string)Application.Current.TryFindResource("AntiLogger.Scan.Hint.3"),
                (string)Application.Current.TryFindResource("AntiLogger.Scan.Hint.4"),
                (string)Application.Current.TryFindResource("AntiLogger.Scan.Hint.5")
            };

            _hintHelper = new HintHelper(hints);

            // A single group description is shared by all three sources, so every list groups its
            // rows by the entry's Type property.
            PropertyGroupDescription groupByType = new PropertyGroupDescription("Type");
            
            _threatCollectionSource.Source = _threatCollection;
            _threatCollectionSource.GroupDescriptions.Add(groupByType);

            _ignoredCollectionSource.Source = _ignoredCollection;
            _ignoredCollectionSource.GroupDescriptions.Add(groupByType);

            _blockedCollectionSource.Source = _blockedCollection;
            _blockedCollectionSource.GroupDescriptions.Add(groupByType);

            AbstractApplication.Log?.Info($"AppPath:{ApplicationPathHelper.GetApplicationPath()}");
            
            // Each token is bound to a handler here. Other colleagues trigger these with
            // NotifyColleagues, and so does this class itself, for example UpdateAllCounts,
            // AddEmptyThreat and ChangeView.
            _mediator = Mediator.Instance;
            _mediator.Register(MediatorToken.SetWindowsTaskbarProgress, SetTaskbarProgress);
            _mediator.Register(MediatorToken.SetTaskbarState, SetTaskbarState);
            _mediator.Register(MediatorToken.FlashTaskbar, FlashTaskbar);
            _mediator.Register(MediatorToken.UnflashTaskbar, UnflashTaskbar);
            _mediator.Register(MediatorToken.ResetWindowsTaskbarProgress, ResetTaskbar);
            _mediator.Register(MediatorToken.ChangeView, ChangeView);
            _mediator.Register(MediatorToken.ChangeToLastView, ChangeToLastView);
            _mediator.Register(MediatorToken.UpdateLists, UpdateLists);
            _mediator.Register(MediatorToken.UpdateAllCounts, UpdateAllCounts);
            _mediator.Register(MediatorToken.UpdateThreatCount, UpdateThreatCount);
            _mediator.Register(MediatorToken.UpdateIgnoreCount, UpdateIgnoreCount);
            _mediator.Register(MediatorToken.UpdateBlockCount, UpdateBlockCount);
            _mediator.Register(MediatorToken.ReceiveThreat, ReceiveThreat);
            _mediator.Register(MediatorToken.ReceiveProcess, ReceiveProcess);
            _mediator.Register(MediatorToken.CancelScan, CancelScan);
            _mediator.Register(MediatorToken.AddEmptyThreat, AddEmptyThreat);

            // A null result from a helper counts as an empty list, so the Any checks and Count
            // reads later never see null.
            _ignoreList = _ignorelistHelper.GetList() ?? new List<ThreatEntry>();
            _blockList = _blocklistHelper.GetBlockedEntries() ?? new List<BlockedEntry>();

            AbstractApplication.Log?.Info($"Got {_blockList.Count} blocked entries from json file.");

            // The hints are shuffled before the first one is picked for HintMessage.
            _hintHelper.Fisher_Yates_Shuffle(hints);
            HintMessage = _hintHelper.GetRandomHint();

            // The history starts on the threat list view, so ChangeToLastView has an entry below
            // any view pushed later.
            ViewHistory = new LinkedList<MediatorView>();
            ViewHistory.AddFirst(MediatorView.Threatlist);
            
            // Found entries, progress percents and both kinds of finish are routed into this class
            // through these delegate properties.
            _scanController = new ScanController(AbstractApplication.AppInformation, AbstractApplication.Log, App.Whitelist)
            {
                FoundEntry = ThreatFound,
                UpdateProgress = ScanProgress,
                FinishScan = ScanFinished,
                FinishSingleScan = SingleScanFinished
            }; 
        }

        /// <summary>
        /// Returns the first supported browser with the given type, or null when the scanner
        /// supports none of that type.
        /// </summary>
        public IBrowser GetBrowser(BrowserType browserType)
        {
            return _scanController.SupportedBrowsers.FirstOrDefault(x => x.BrowserType == browserType);
        }

#region LanguageChanged
        /// <summary>
        /// Re-fetches each entry so that text taken from resources follows the new language.
        /// Replacing an item through the indexer raises a Replace change, so the bound views
        /// update. Placeholder rows are dropped because their text was translated when they were
        /// made; the call at the end rebuilds them.
        /// </summary>
        private void LanguageChanged(AbLanguage.Model.LanguageMeta newLanguage)
        {
            for (var i = 0; i < _threatCollection.Count; i++)
            {
                if (_threatCollection[i].Status != ThreatStatus.NoExtensionPresent)
                {
                    _threatCollection[i] = _scanController.GetThreatInformation(_threatCollection[i]);
                }
                else 
                {
                    // The next entry moves up to i, so i stays where it is.
                    _threatCollection.RemoveAt(i--);
                }
            }

            for (var i = 0; i < _ignoredCollection.Count; i++)
            {
                _ignoredCollection[i] = _scanController.GetThreatInformation(_ignoredCollection[i]);
            }

            for (var i = 0; i < _blockedCollection.Count; i++)
            {
                var entry = _scanController.GetThreatInformation(_blockedCollection[i]);
                // GetThreatInformation fills in and returns the same entry, so it stays the
                // BlockedEntry with its block data and status-change subscription.
                _blockedCollection[i] = (BlockedEntry)entry;
            }

            // The counts are unchanged, but the format strings are now in the new language, so the
            // labels are rebuilt.
            ThreatCountLabel = string.Format(Application.Current.Resources["AntiLogger.ListNavigation.Category.Unhandled"] as string, ThreatCount);
            BlockedCountLabel = string.Format(Application.Current.Resources["AntiLogger.ListNavigation.Category.Blocked"] as string, BlockedCount);
            IgnoredCountLabel = string.Format(Application.Current.Resources["AntiLogger.ListNavigation.Category.Ignored"] as string, IgnoreCount);
            // The placeholders were removed above, so this can add fresh ones in the new language.
            // If the threat list is now empty, AddEmptyThreat returns without adding anything.
            AddEmptyThreat(_threatCollection, null);
        }

#endregion
#region Scanning
        /// <summary>
        /// A cancelled scan reports no finish, so the finishing steps run here on what was found so
        /// far.
        /// </summary>
        private void CancelScan(object arg1, object arg2)
        {
            _scanController.CancelScan();
            ScanFinished();
        }

        /// <summary>
        /// A mediator handler for checking one running process. The argument must be a Process,
        /// because it is cast without a check. The awaited call's result is not used here; only a
        /// NullReferenceException is caught and logged.
        /// </summary>
        private async void ReceiveProcess(object process, object arg2)
        {
            if (process == null)
            {
                AbstractApplication.Log?.Info("Process cannot be checked, process parameter was null");
                return;
            }
            try
            {
                AbstractApplication.Log?.Info("Checking process '" + ((Process)process).ProcessName + "' for keyloggers, clipboard misuse and invalid certificates");
                await _scanController.GetThreat((Process)process, true, true, true);
            }
            catch (NullReferenceException e)
            {
                AbstractApplication.Log?.Error($"Error while checking process", e);
                if(_scanController == null)
                    AbstractApplication.Log?.Error("scanController is null");
            }
        }

        /// <summary>
        /// Adds a threat pushed through the mediator, but only when its path is in none of the
        /// three lists. Paths are compared case-insensitively, for example "C:\A.exe" matches
        /// "c:\a.exe". The whole check-and-add runs on the dispatcher, so it cannot interleave with
        /// other UI-thread edits.
        /// </summary>
        private void ReceiveThreat(object entry, object arg2)
        {
            if (entry == null)
                return;

            _dispatcher.Invoke(() =>
            {
                if (!_threatCollection.Any(x =>
                    x.Path.Equals(((ThreatEntry)entry).Path, StringComparison.OrdinalIgnoreCase)))
                {
                    if (_ignoredCollection.Any(x =>
                        x.Path.Equals(((ThreatEntry)entry).Path, StringComparison.OrdinalIgnoreCase)))
                    {
                        return;
                    }

                    if (_blockedCollection.Any(
                        x => x.Path.Equals(((ThreatEntry)entry).Path, StringComparison.OrdinalIgnoreCase)))
                    {
                        return;
                    }

                    ((ThreatEntry)entry).PropertyChanged += ThreatEntry_PropertyChanged;
                    _threatCollection.Add((ThreatEntry)entry);
                    // The counts are recomputed from the collections instead of being incremented.
                    _mediator.NotifyColleagues(MediatorToken.UpdateAllCounts);
                }
            });
        }

        /// <summary>
        /// Runs after a single-process check. It syncs the tray, then merges the ignore and block
        /// lists as they are stored now into the views, adding only paths that are not yet shown.
        /// </summary>
        private void SingleScanFinished()
        {
            // The tray receives a copy of the threat list taken before the merge below. Later
            // changes to the collection do not alter that copy.
            _mediator.NotifyColleagues(MediatorToken.SyncListToTray, _threatCollection.ToList());
            
            _dispatcher.Invoke(() =>
            {
                var entriesToAdd = new List<ThreatEntry>();
                foreach (var entry in _ignorelistHelper.GetList())
                {
                    if (_ignoredCollection
                        .Any(x => x.Path.Equals(entry.Path, StringComparison.OrdinalIgnoreCase)))
                    {
                        continue;
                    }

                    // Entries that have database info get their name and origin from the first
                    // DbInfos record. Its classification text maps as follows: "low" or "none"
                    // gives Good with the Ignore recommendation, "medium" gives MediumThreat and
                    // "high" gives HighThreat, both with Block. The string comparisons are
                    // case-sensitive, and any other value leaves Classification unchanged.
                    if (entry.DbInfoSet)
                    {
                        entry.Name = entry.DbInfos[0].DescriptionName;
                        entry.Origin = string.Format(Application.Current.TryFindResource("AntiLoggerScanner.Threat.Origin") as string, entry.DbInfos[0].Origin);
                        if (entry.DbInfos[0].Classification.Equals("low") ||
                            entry.DbInfos[0].Classification.Equals("none"))
                        {
                            entry.Classification = ThreatClassification.Good;
                            entry.Recommendation =
                                Application.Current.TryFindResource("AntiLoggerScanner.Threat.Recommendation.Ignore") as
                                    string;
                        }
                        else if (entry.DbInfos[0].Classification.Equals("medium"))
                        {
                            entry.Classification = ThreatClassification.MediumThreat;
                            entry.Recommendation =
                                Application.Current.TryFindResource("AntiLoggerScanner.Threat.Recommendation.Block") as
                                    string;
                        }
                        else if (entry.DbInfos[0].Classification.Equals("high"))
                        {
                            entry.Classification = ThreatClassification.HighThreat;
                            entry.Recommendation =
                                Application.Current.TryFindResource("AntiLoggerScanner.Threat.Recommendation.Block") as
                                    string;
                        }
                    }

                    entry.PropertyChanged += ThreatEntry_PropertyChanged;
                    entriesToAdd.Add(entry);
                }
                // New entries are collected first and added after the loop, so the duplicate check
                // compares only against rows that were shown before this call.
                if (entriesToAdd.Count > 0)
                {
                    foreach (var ignoreEntry in entriesToAdd)
                    {
                        _ignoredCollection.Add(ignoreEntry);
                    }
                }

                // Same merge as above, for the stored block list read fresh from the helper.
                var bentriesToAdd = new List<BlockedEntry>();
                foreach (var bEntry in _blocklistHelper.GetBlockedEntries())
                {
                    if (_blockedCollection
                        .Any(x => x.Path.Equals(bEntry.Path, StringComparison.OrdinalIgnoreCase)))
                    {
                        continue;
                    }

                    if (bEntry.DbInfoSet)
                    {
                        bEntry.Name = bEntry.DbInfos[0].DescriptionName;
                        bEntry.Origin = string.Format(Application.Current.TryFindResource("AntiLoggerScanner.Threat.Origin") as string, bEntry.DbInfos[0].Origin);
                        if (bEntry.DbInfos[0].Classification.Equals("low") ||
                            bEntry.DbInfos[0].Classification.Equals("none"))
                        {
                            bEntry.Classification = ThreatClassification.Good;
                            bEntry.Recommendation =
                                Application.Current.TryFindResource("AntiLoggerScanner.Threat.Recommendation.Ignore") as
                                    string;
                        }
                        else if (bEntry.DbInfos[0].Classification.Equals("medium"))
                        {
                            bEntry.Classification = ThreatClassification.MediumThreat;
                            bEntry.Recommendation =
                                Application.Current.TryFindResource("AntiLoggerScanner.Threat.Recommendation.Block") as
                                    string;
                        }
                        else if (bEntry.DbInfos[0].Classification.Equals("high"))
                        {
                            bEntry.Classification = ThreatClassification.HighThreat;
                            bEntry.Recommendation =
                                Application.Current.TryFindResource("AntiLoggerScanner.Threat.Recommendation.Block") as
                                    string;
                        }
                    }

                    bEntry.PropertyChanged += ThreatEntry_PropertyChanged;
                    bentriesToAdd.Add(bEntry);
                }
                if (bentriesToAdd.Count > 0)
                {
                    foreach (var blockedEntry in bentriesToAdd)
                    {
                        _blockedCollection.Add(blockedEntry);
                    }
                }
            });

            // Set outside the dispatcher block, after the merge has finished. UpdateAllCounts then
            // recomputes all three counts from the collections.
            EmptyBlockedListVisibility = _blockedCollection != null && _blockedCollection.Count > 0 ? Visibility.Collapsed : Visibility.Visible;
            EmptyIgnoredListVisibility = _ignoredCollection != null && _ignoredCollection.Count > 0 ? Visibility.Collapsed : Visibility.Visible;
            
            _mediator.NotifyColleagues(MediatorToken.UpdateAllCounts);
        }

        /// <summary>
        /// The FoundEntry callback for a full scan. The status checks run in order and later ones
        /// win: a path on the ignore list sets Ignored; one on the block list or already shown in
        /// the threat list sets Blocked. For example, a path on both stored lists ends as Blocked.
        /// Blocked entries only raise BlockedCount; their rows come from _blockList in
        /// ScanFinished.
        /// </summary>
        private void ThreatFound(ThreatEntry entry)
        {
            if (_ignoreList.Any(x => x.Path.Equals(entry.Path, StringComparison.OrdinalIgnoreCase)))
            {
                entry.Status = ThreatStatus.Ignored;
            }

            if (_blockList.Any(x => x.Path.Equals(entry.Path, StringComparison.OrdinalIgnoreCase)))
            {
                entry.Status = ThreatStatus.Blocked;
            }

            if (_threatCollection.Any(x => x.Path.Equals(entry.Path, StringComparison.OrdinalIgnoreCase)))
            {
                entry.Status = ThreatStatus.Blocked;
            }

            // Subscribing after the status is assigned means the assignments above do not reach
            // ThreatEntry_PropertyChanged for this entry.
            entry.PropertyChanged += ThreatEntry_PropertyChanged;
            
            switch (entry.Status)
            {
                case ThreatStatus.Default:
                    // This path comparison is case-sensitive, but a case-insensitive match would
                    // already have set Blocked above, so only new paths reach it.
                    if (!_threatCollection.Any(x => x.Path.Equals(entry.Path)))
                    {
                        _threatCollection.Add(entry);
                        ThreatCount++;
                    }
                    break;
                case ThreatStatus.Ignored:
                    if (!_ignoredCollection.Any(x => x.Path.Equals(entry.Path, StringComparison.OrdinalIgnoreCase)))
                    {
                        IgnoreCount++;
                        _ignoredCollection.Add(entry);
                    }
                    break;
                case ThreatStatus.Blocked:
                    BlockedCount++;
                    break;
            }
        }
        
        /// <summary>
        /// Fills an entry from its process alone: the name comes from the process, and the
        /// description and company come from the main module's file version info when a module is
        /// present. The classification is always set to Unknown, and DbInfoSet is cleared so the
        /// database text path is not used for it.
        /// </summary>
        private ThreatEntry GetThreatInformationWithoutDatabase(ThreatEntry entry)
        {
            var process = entry.Process;
            if (process != null)
            {
                entry.Name = process.ProcessName;
                if (process.MainModule != null)
                {
                    entry.Description = process.MainModule.FileVersionInfo.FileDescription;
                    entry.Origin = process.MainModule.FileVersionInfo.CompanyName;
                }
            }

            entry.Classification = ThreatClassification.Unknown;
            entry.Recommendation = Application.Current.TryFindResource("AntiLogger.Threat.Recommendation.Unknown") as string;
            entry.DbInfoSet = false;
            return entry;
        }

        /// <summary>
        /// Only reacts to Status changes. Default and NoExtensionPresent are forwarded as they are.
        /// Ignored is forwarded only when no ignored row has the same path; that comparison is
        /// case-sensitive. Blocked wraps the entry in a new BlockedEntry first.
        /// </summary>
        private void ThreatEntry_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (!e.PropertyName.Equals("Status", StringComparison.OrdinalIgnoreCase)) return;
            switch (((ThreatEntry)sender).Status)
            {
                case ThreatStatus.Default:
                    try
                    {
                        _mediator.NotifyColleagues(MediatorToken.UpdateLists, (ThreatEntry)sender);
                    }
                    catch (Exception ex)
                    {
                        AbstractApplication.Log?.Error("Error while updating the threats list", ex);
                    }
                    break;
                case ThreatStatus.Ignored:
                    if (_ignoredCollection.Where(x => x.Path.Equals(((ThreatEntry)sender).Path)).Count() == 0)
                    {
                        _mediator.NotifyColleagues(MediatorToken.UpdateLists, (ThreatEntry)sender);
                    }
                    break;
                case ThreatStatus.Blocked:
                    // The wrapper records the current time and the blocked file name. For a path
                    // "C:\a.exe" the name becomes "C:\a.exe.antilogger.blocked". The wrapper is
                    // subscribed so its own later status changes are handled here too.
                    var bEntry = new BlockedEntry((ThreatEntry)sender);
                    
                    bEntry.BlockDate = DateTime.Now;
                    bEntry.BlockedFilename = ((ThreatEntry)sender).Path + ".antilogger.blocked";
                    bEntry.PropertyChanged += ThreatEntry_PropertyChanged;

                    _mediator.NotifyColleagues(MediatorToken.UpdateLists, bEntry);
                    break;
                case ThreatStatus.NoExtensionPresent:
                    try
                    {
                        _mediator.NotifyColleagues(MediatorToken.UpdateLists, (ThreatEntry) sender);
                    }
                    catch (Exception e1)
                    {
                        AbstractApplication.Log.Error(e1.Message);
                    }

                    break;
            }
        }

        /// <summary>
        /// Moves an entry to the list that matches its status. First, a row with the same path
        /// (case-insensitive) is removed from each of the three lists, then the entry is added by
        /// status. NoExtensionPresent is removed and not added back. Counts are not recomputed
        /// here.
        /// </summary>
        public void UpdateLists(object entry, object obj)
        {
            if (entry == null)
            {
                AbstractApplication.Log?.Error("Cannot update Lists, because entry is null");
                return;
            }

            if (_threatCollection.Any(x => x.Path.Equals(((ThreatEntry)entry).Path, StringComparison.OrdinalIgnoreCase)))
            {
                _dispatcher.Invoke(() =>
                {
                    // The initial index is never used on its own: RemoveAt runs only when a match
                    // set it. If several rows match, the loop keeps overwriting the index, so the
                    // last matching one is removed.
                    var index = 9999;
                    var any = false;
                    for (var i = 0; i < _threatCollection.Count; i++)
                    {
                        if (!_threatCollection[i].Path.Equals(((ThreatEntry)entry).Path, StringComparison.OrdinalIgnoreCase))
                            continue;
                        any = true;
                        index = i;
                    }
                    if (any)
                    {
                        _threatCollection.RemoveAt(index);
                    }
                });
            }
            if (_ignoredCollection.Any(x => x.Path.Equals(((ThreatEntry)entry).Path, StringComparison.OrdinalIgnoreCase)))
            {
                _dispatcher.Invoke(() =>
                {
                    var index = 9999;
                    var any = false;
                    for (var i = 0; i < _ignoredCollection.Count; i++)
                    {
                        if (!_ignoredCollection[i].Path.Equals(((ThreatEntry)entry).Path, StringComparison.OrdinalIgnoreCase))
                            continue;
                        any = true;
                        index = i;
                    }
                    if (any)
                    {
                        _ignoredCollection.RemoveAt(index);
                    }
                });
            }
            if (_blockedCollection.Any(x => x.Path.Equals(((ThreatEntry)entry).Path, StringComparison.OrdinalIgnoreCase)))
            {
                _dispatcher.Invoke(() =>
                {
                    var index = 9999;
                    var any = false;
                    for (var i = 0; i < _blockedCollection.Count; i++)
                    {
                        if (!_blockedCollection[i].Path.Equals(((ThreatEntry)entry).Path, StringComparison.OrdinalIgnoreCase))
                            continue;
                        any = true;
                        index = i;
                    }
                    if (any)
                    {
                        _blockedCollection.RemoveAt(index);
                    }
                });
            }
            switch (((ThreatEntry)entry).Status)
            {
                case ThreatStatus.Default:
                    _dispatcher.Invoke(() =>
                    {
                        _threatCollection.Add((ThreatEntry)entry);
                    });
                    break;
                case ThreatStatus.Ignored:
                    _dispatcher.Invoke(() =>
                    {
                        _ignoredCollection.Add((ThreatEntry)entry);
                    });
                    break;
                case ThreatStatus.Blocked:
                    // The type tests are exact, so a BlockedEntry is added as it is and a plain
                    // ThreatEntry is wrapped. Any other subclass with Blocked status is not added.
                    if (entry.GetType() == typeof(BlockedEntry))
                    {
                        _dispatcher.Invoke(() =>
                        {
                            _blockedCollection.Add((BlockedEntry)entry);
                        });
                    }
                    else if (entry.GetType() == typeof(ThreatEntry))
                    {
                        var bEntry = new BlockedEntry((ThreatEntry)entry);
                        _dispatcher.Invoke(() =>
                        {
                            _blockedCollection.Add(bEntry);
                        });
                    }
                    break;
            }

            // Once a real entry has moved, a placeholder left alone in the threat list is removed.
            ClearEmptyThreats();
        }

        /// <summary>
        /// Clears the threat list only when its single row is a placeholder. With real entries
        /// present, a placeholder stays.
        /// </summary>
        private void ClearEmptyThreats()
        {
            if (_threatCollection.Count == 1 && _threatCollection[0].Status == ThreatStatus.NoExtensionPresent)
            {
                _threatCollection.Clear();
            }
        }

        /// <summary>
        /// A new scan starts only while the threat list is empty. Otherwise the finishing steps run
        /// again on the current results. The ignore list is reloaded first so ThreatFound checks
        /// against the stored ignore list as it is now.
        /// </summary>
        public void ScanThreats()
        {
            if (_threatCollection != null && _threatCollection.Count == 0)
            {
                _ignoreList = _ignorelistHelper.GetList() ?? new List<ThreatEntry>();
                _scanController.GetThreats(true, true, true);
            }
            else
            {
                ScanFinished();
            }
        }

        /// <summary>
        /// Also reached from CancelScan and from ScanThreats when results already exist. The order
        /// is: show the app, flash and reset the taskbar, send the tray a copy of the threats,
        /// merge the loaded ignore and block lists into the views, set the visibilities, recompute
        /// counts, stop the animation, record the daily notification, then request the placeholder
        /// row. Any exception along the way is logged, and the remaining steps are skipped.
        /// </summary>
        private void ScanFinished()
        {
            try
            {
                _dispatcher.Invoke(() =>
                {
                    Mediator.Instance.NotifyColleagues(MediatorToken.ShowApp);
                });
                _mediator.NotifyColleagues(MediatorToken.FlashTaskbar);
                _mediator.NotifyColleagues(MediatorToken.ResetWindowsTaskbarProgress);
                _mediator.NotifyColleagues(MediatorToken.SyncListToTray, _threatCollection.ToList());
                _dispatcher.Invoke(() =>
                {
                    if (_ignoreList != null && _ignoreList.Count > 0)
                    {
                        foreach (var iEntry in _ignoreList)
                        {
                            // The duplicate check is case-insensitive, so running ScanFinished
                            // again does not add the stored entries twice.
                            if (!_ignoredCollection
                                .Any(x => x.Path.Equals(iEntry.Path, StringComparison.OrdinalIgnoreCase)))
                            {
                                iEntry.PropertyChanged += ThreatEntry_PropertyChanged;
                                _ignoredCollection.Add(iEntry);
                            }
                        }
                    }

                    if (_blockList != null && _blockList.Count > 0)
                    {
                        foreach (var bEntry in _blockList)
                        {
                            if (!_blockedCollection
                                .Any(x => x.Path.Equals(bEntry.Path, StringComparison.OrdinalIgnoreCase)))
                            {
                                bEntry.PropertyChanged += ThreatEntry_PropertyChanged;
                                _blockedCollection.Add(bEntry);
                            }
                        }
                    }

                    // Set on the dispatcher together with the merge, so each value reflects the
                    // lists after the stored entries have been added.
                    EmptyThreatListVisibility = _threatCollection != null && _threatCollection.Count > 0 ? Visibility.Collapsed : Visibility.Visible;
                    EmptyBlockedListVisibility = _blockedCollection != null && _blockedCollection.Count > 0 ? Visibility.Collapsed : Visibility.Visible;
                    EmptyIgnoredListVisibility = _ignoredCollection != null && _ignoredCollection.Count > 0 ? Visibility.Collapsed : Visibility.Visible;
                });
                _mediator.NotifyColleagues(MediatorToken.UpdateAllCounts);
                _mediator.NotifyColleagues(MediatorToken.StopLoadingAnimation);
                // The notification gets a copy of the collection, not the live one.
                _notificationHelper.AddDailyNotification(new List<ThreatEntry>(_threatCollection));
                // Sent through the mediator with the threat list as the argument. AddEmptyThreat
                // then decides whether a placeholder is needed.
                _mediator.NotifyColleagues(MediatorToken.AddEmptyThreat, _threatCollection);
            }
            catch (Exception ex)
            {
                AbstractApplication.Log?.Error("Error while finishing the scan", ex);
            }
        }

        /// <summary>
        /// Adds one placeholder row when the threat list has only one of the two types: only
        /// keyloggers adds a "no extension" row, and only extensions adds a "no keylogger" row.
        /// Both or neither adds nothing. It returns early if the argument is not an
        /// IEnumerable&lt;ThreatEntry&gt;, is empty, or already holds a placeholder. Emptiness and
        /// existing placeholders are checked on the argument, while the types are read from
        /// _threatCollection.
        /// </summary>
        private void AddEmptyThreat(object arg1, object arg2)
        {
            if (!(arg1 is IEnumerable<ThreatEntry> entries)) return;
            {
                if (!entries.Any()) return;
                if (entries.Any(a => a.Status == ThreatStatus.NoExtensionPresent)) return;

                var hasLoggers = _threatCollection.Any(a => a.Type == ThreatType.KeyLogger);
                var hasExtensions = _threatCollection.Any(a => a.Type == ThreatType.Extension);

                if (hasLoggers && hasExtensions == false)
                {
                    // The placeholder uses NoExtensionPresent as its marker. UpdateThreatCount
                    // skips it, LanguageChanged drops it, and ClearEmptyThreats removes it when it
                    // is the only row. It is not subscribed to ThreatEntry_PropertyChanged.
                    var entry = new ThreatEntry
                    {
                        Type = ThreatType.Extension,
                        Name = AbstractApplication.Language.GetTranslation("AntiLogger.Notifications.Threats.Zero.Description"),
                        Path = AbstractApplication.Language.GetTranslation("AntiLogger.ThreatListViews.NoExtension"),
                        Origin = "",
                        Classification = ThreatClassification.Default,
                        Recommendation = "",
                        Status = ThreatStatus.NoExtensionPresent
                    };

                    _dispatcher.Invoke(() =>
                    {
                        _threatCollection.Add(entry);
                    });
                }

                if (hasLoggers == false && hasExtensions)
                {
                    var entry = new ThreatEntry
                    {
                        Type = ThreatType.KeyLogger,
                        Name = AbstractApplication.Language.GetTranslation("AntiLogger.Notifications.Threats.Zero.Description"),
                        Path = AbstractApplication.Language.GetTranslation("AntiLogger.ThreatListViews.NoKeyLogger"),
                        Origin = "",
                        Classification = ThreatClassification.Default,
                        Recommendation = "",
                        Status = ThreatStatus.NoExtensionPresent
                    };

                    _dispatcher.Invoke(() =>
                    {
                        _threatCollection.Add(entry);
                    });
                }
            }
        }

        /// <summary>
        /// The count always comes from the collection itself, so it cannot drift from what is
        /// shown; the "no keylogger / no extension" placeholder row is left out.
        /// </summary>
        private void UpdateThreatCount(object arg1, object arg2)
        {
            ThreatCount = _threatCollection.Count(x => x.Status != ThreatStatus.NoExtensionPresent);
            // Disposing the deferral at once refreshes the view and its grouping.
            _threatCollectionSource.DeferRefresh().Dispose();
        }

        private void UpdateIgnoreCount(object arg1, object arg2)
        {
            // Unlike the threat count, every row counts here, because placeholders are only added
            // to the threat list.
            IgnoreCount = _ignoredCollection.Count;
            // Disposing the deferral at once refreshes the ignored view and its grouping.
            _ignoredCollectionSource.DeferRefresh().Dispose();
        }

        private void UpdateBlockCount(object arg1, object arg2)
        {
            BlockedCount = _blockedCollection.Count;
            // Disposing the deferral at once refreshes the blocked view and its grouping.
            _blockedCollectionSource.DeferRefresh().Dispose();
        }

        /// <summary>
        /// Passes null arguments because the three handlers ignore theirs and always read the
        /// collections directly.
        /// </summary>
        private void UpdateAllCounts(object arg1, object arg2)
        {
            UpdateThreatCount(null, null);
            UpdateIgnoreCount(null, null);
            UpdateBlockCount(null, null);
        }

        /// <summary>
        /// Shows the empty-threat hint whenever the list becomes empty and hides it otherwise. A
        /// list holding only a placeholder counts as non-empty, so the hint stays hidden.
        /// </summary>
        private void ThreatListChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (sender is ObservableCollection<ThreatEntry> entries && entries.Count > 0)
                _dispatcher.Invoke(() =>
                {
                    EmptyThreatListVisibility = Visibility.Collapsed;
                });
            else
            {
                _dispatcher.Invoke(() =>
                {
                    EmptyThreatListVisibility = Visibility.Visible;
                });
            }
        }

        /// <summary>
        /// Same rule as ThreatListChanged, for the blocked list's empty-state hint.
        /// </summary>
        private void BlockedListChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (sender is ObservableCollection<BlockedEntry> entries && entries.Count > 0)
                _dispatcher.Invoke(() =>
                {
                    EmptyBlockedListVisibility = Visibility.Collapsed;
                });
            else
            {
                _dispatcher.Invoke(() =>
                {
                    EmptyBlockedListVisibility = Visibility.Visible;
                });
            }
        }

        /// <summary>
        /// Same rule as ThreatListChanged, for the ignored list's empty-state hint.
        /// </summary>
        private void IgnoredListChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (sender is ObservableCollection<ThreatEntry> entries && entries.Count > 0)
                _dispatcher.Invoke(() =>
                {
                    EmptyIgnoredListVisibility = Visibility.Collapsed;
                });
            else
            {
                _dispatcher.Invoke(() =>
                {
                    EmptyIgnoredListVisibility = Visibility.Visible;
                });
            }
        }
#endregion
#region Views

        /// <summary>
        /// Pushes the view onto the history unless it is already last, so repeated requests for the
        /// current view add nothing. For example, [Threatlist] plus ChangeView(Threatlist) stays
        /// [Threatlist]. The event fires in both cases.
        /// </summary>
        private void ChangeView(object view, object obj2)
        {
            if (ViewHistory.Last.Value != (MediatorView) view)
                ViewHistory.AddLast((MediatorView) view);

            if (view != null && view.GetType() == typeof(MediatorView))
                ViewChanged?.Invoke((MediatorView) view, obj2);
        }

        /// <summary>
        /// Reads the view under the current one and pops the current one, then sends ChangeView for
        /// that view. Because it is now last, ChangeView does not push it again. For example,
        /// [Threatlist, Settings] becomes [Threatlist]. With a single entry, Previous is null, and
        /// the resulting exception is caught and logged with the history left unchanged.
        /// </summary>
        private void ChangeToLastView(object arg1, object arg2)
        {
            try
            {
                var newView = ViewHistory.Last.Previous.Value;
                ViewHistory.RemoveLast();
                _mediator.NotifyColleagues(MediatorToken.ChangeView, newView, arg1);
            }
            catch (Exception e1)
            {
                AbstractApplication.Log.Error("Error while changing to Previous view", e1);
            }
        }

        /// <summary>
        /// Replaces the hint shown with another one picked by the hint helper.
        /// </summary>
        public void ChangeHint()
        {
            HintMessage = _hintHelper.GetRandomHint();
        }
#endregion

        /// <summary>
        /// A mediator handler that sets the taskbar fraction back to zero; ScanFinished sends it.
        /// </summary>
        private void ResetTaskbar(object arg1, object obj2)
        {
            TaskbarProgress = 0;
        }

        /// <summary>
        /// The UpdateProgress callback. Progress gets the raw percent on the dispatcher, and the
        /// same number goes through the mediator to SetTaskbarProgress.
        /// </summary>
        private void ScanProgress(int percent)
        {
            try
            {
                _dispatcher.Invoke(() => Progress = percent);
                _mediator.NotifyColleagues(MediatorToken.SetWindowsTaskbarProgress, percent);
            }
            catch (Exception ex)
            {
                AbstractApplication.Log?.Error("Error while scanning", ex);
            }
        }

        /// <summary>
        /// The argument is read back through ToString and parsed, so any numeric type works. For
        /// example, the int 45 becomes "45", then 0.45. Text that is not a number makes
        /// double.Parse throw FormatException.
        /// </summary>
        private void SetTaskbarProgress(object arg1, object obj2)
        {
            if (arg1 != null)
                TaskbarProgress = double.Parse(arg1.ToString())/100;
        }

        private void UnflashTaskbar(object arg1, object obj2)
        {
            // Runs on the dispatcher because it touches the main window.
            _dispatcher.Invoke(() => TaskbarHelper.StopFlashingWindow(Application.Current.MainWindow));
        }

        private void FlashTaskbar(object arg1, object obj2)
        {
            // Runs on the dispatcher because it touches the main window; ScanFinished sends this
            // token.
            _dispatcher.Invoke(() => TaskbarHelper.FlashWindow(Application.Current.MainWindow, 4));
        }

        /// <summary>
        /// Ignores any argument that is not a TaskbarItemProgressState. Unlike the flash handlers,
        /// this one does not go through the dispatcher, so it must be notified from the UI thread.
        /// </summary>
        private void SetTaskbarState(object arg1, object obj2)
        {
            if (arg1.GetType() != typeof(System.Windows.Shell.TaskbarItemProgressState))
                return;

            Application.Current.MainWindow.TaskbarItemInfo.ProgressState = (System.Windows.Shell.TaskbarItemProgressState)arg1;
        }
    }
}
