/*
 * Backs the notification panel: it loads stored notifications through NotificationHelper, keeps
 * them in an observable collection shown newest first through a sorted collection view, and tracks
 * how many are unread. Other parts of the app drive it through mediator tokens registered in the
 * constructor to add, replace, remove, clear, mark and unmark notifications. In turn it broadcasts
 * tokens of its own to expand or minimize the bar and to open popups. A PropertyChanged handler
 * writes each change of a notification's IsRead flag back through the helper, and a timer
 * refreshes the view about once a minute on the UI thread.
 */
using AbCommons.Commands;
using AbCommons.Helper;
using AbCommons.ViewModels;
using AbDefault;
using AntiLogger.Helper;
using AntiLogger.Model.Mediator;
using AntiLoggerGlobal.Models;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Threading;
using System.Windows.Data;

namespace AntiLogger.ViewModel.ViewModels{
	public class NotificationPanelViewModel : BaseViewModel {
		private AbLog.Commons.Interfaces.IAbLog _log;
		private ObservableCollection<Notification> _notifications;
        private readonly IMediator _mediator;
        private readonly System.Timers.Timer _timer;
		/// <summary>
		/// Dispatcher of the thread that ran the constructor; timer and mediator callbacks marshal
		/// collection changes onto it.
		/// </summary>
		private readonly Dispatcher _dispatcher;
		private readonly NotificationHelper _notificationHelper;
		private ListCollectionView _notificationListView;
        private Notification _selectedNotification;

		public ObservableCollection<Notification> Notifications {
			get { return _notifications; }
			set { SetProperty(ref _notifications, value); }
		}

        public Notification SelectedNotification {
            get { return _selectedNotification; }
            set {
                // Selecting a notification sends UnmarkNotification, which this instance handles
                // by setting IsRead to true and recounting; clearing the selection sends null,
                // which that handler only logs.
                _mediator.NotifyColleagues(MediatorToken.UnmarkNotification, value);
                SetProperty(ref _selectedNotification, value);
            }
        }

        public WindowsVersion WindowsVersion {
			get { return WindowsVersionHelper.Version; }
		}

        private int _unreadNotificationCounter;
        private bool _isPanelExpanded;

        public bool IsPanelExpanded {
            get { return _isPanelExpanded; }
            set { SetProperty(ref _isPanelExpanded, value); }
        }

        public int UnreadNotificationCounter {
            get { return _unreadNotificationCounter; }
            set { SetProperty(ref _unreadNotificationCounter, value); }
        }

        public ListCollectionView NotificationListView {
            get { return _notificationListView; }
            set { SetProperty(ref _notificationListView, value); }
        }

		public System.Windows.Input.ICommand ExpandPanelCommand { get; }
		public System.Windows.Input.ICommand MinimizePanelCommand { get; }
		public System.Windows.Input.ICommand ShowNotificationCommand { get; }

        public System.Windows.Input.ICommand DeleteAllNotificationsCommand { get; }

        public NotificationPanelViewModel() {
            _log = AbstractApplication.Log;
			_mediator = AntiLogger.Model.Mediator.Mediator.Instance;
			_dispatcher = Dispatcher.CurrentDispatcher;
			_notificationHelper = new NotificationHelper(AbstractApplication.Log, AbstractApplication.AppInformation);

            Notifications = new ObservableCollection<Notification>(_notificationHelper.GetNotifications());
            // Each loaded notification gets the IsRead handler so that reading or marking it is
            // persisted; notifications added later get it in AddNotification.
            foreach (Notification n in Notifications) {
                n.PropertyChanged += notificationChanged;
            }
            NotificationListView = (ListCollectionView)CollectionViewSource.GetDefaultView(Notifications);
            // The sort is set on the default view, so items added later also land in order, newest
            // Date first.
            NotificationListView.SortDescriptions.Add(new SortDescription("Date", ListSortDirection.Descending));

            // Elapsed fires on a thread-pool thread, which is why RefreshTime goes through the
            // dispatcher.
            _timer = new System.Timers.Timer(60010); // ~ 1 min
            _timer.Elapsed += RefreshTime;
            _timer.Start();
            if (Notifications != null) {
                UnreadNotificationCounter = Notifications
                    .Where(x => !x.IsRead)
                    .Count();
            }
            // These handlers are registered before the TakeNotification request at the end, so any
            // colleague that reacts to that request by sending these tokens reaches them.
            _mediator.Register<object, object>(MediatorToken.AddNotification, AddNotification);
            _mediator.Register<object, object>(MediatorToken.UpdateNotification, UpdateNotification);
			_mediator.Register<object, object>(MediatorToken.RemoveNotification, RemoveNotification);
			_mediator.Register<object, object>(MediatorToken.RemoveAllNotifications, RemoveAllNotifications);
			_mediator.Register<object, object>(MediatorToken.MarkNotification, MarkNotification);
            _mediator.Register<object, object>(MediatorToken.UnmarkNotification, UnmarkNotification);
            _mediator.Register<object, object>(MediatorToken.MinimizeNotificationBar, MinimizeNotificationBar);
			_mediator.Register<object, object>(MediatorToken.UpdateNotificationCounter, UpdateNotificationCounter);

			ExpandPanelCommand = new RelayCommand(ExpandPanel);
			MinimizePanelCommand = new RelayCommand(MinimizePanel);
			ShowNotificationCommand = new RelayCommand(ShowNotification);
			// Delete-all stays disabled while the list is empty.
			DeleteAllNotificationsCommand = new RelayCommand(DeleteAllNotifications, CanDeleteAllNotifications);

			_mediator.NotifyColleagues(MediatorToken.TakeNotification);
        }

        private void DeleteAllNotifications(object obj) {
            // Only asks for the delete-all popup, passing the collection; the list itself is
            // cleared by the RemoveAllNotifications handler.
            _mediator.NotifyColleagues(MediatorToken.ShowDeleteAllNotificationsPopup, Notifications);
        }

        private bool CanDeleteAllNotifications(object obj) {
            return Notifications.Count > 0;
        }

        /// <summary>
        /// Recounts from scratch rather than adjusting by one, so repeated marks cannot make the
        /// count drift; for example, three items with one read give 2.
        /// </summary>
        private void UpdateNotificationCounter(object arg1, object arg2) {
            if(Notifications != null) {
                UnreadNotificationCounter = Notifications
                    .Where(x => !x.IsRead)
                    .Count();
            }
        }

		private void ShowNotification(object obj) {
            Notification n = null;
			// Compares exact runtime types, so an instance of a class derived from Notification is
			// also logged and ignored.
			if(obj.GetType() != typeof(Notification)) {
				_log?.Debug("A notification object is required to show notification information as query");
				return;
			}

            n = (Notification)obj;
            // The IsRead change reaches notificationChanged, which stores it before the extended
            // view is requested.
            n.IsRead = true;
			_mediator.NotifyColleagues(MediatorToken.ShowExtendedNotification, n);
            return;
        }

        private void notificationChanged(object sender, PropertyChangedEventArgs e) {
            // Only IsRead changes are written back; other property changes are not stored here.
            if (e.PropertyName.Equals("IsRead")) {
                _notificationHelper.UpdateNotification((Notification)sender);
            }
        }

        private void RefreshTime(object sender, System.Timers.ElapsedEventArgs e) {
            // this task needs to run on UI thread as timer runs only on background thread
            _dispatcher.Invoke(new Action(() => {
                // Refresh re-applies the Date sort and makes the view re-read every item.
                NotificationListView.Refresh();
            }));
        }

        private void ExpandPanel(object obj) {
			_mediator.NotifyColleagues(MediatorToken.ExpandNotificationBar);
			// Two tokens go out before IsPanelExpanded flips, one for the bar and one for its
			// control.
			_mediator.NotifyColleagues(MediatorToken.ExpandNotificationBarControl);

			IsPanelExpanded = true;
        }

        private void MinimizePanel(object obj) {
			// Collapsing is not done here: the token reaches this instance's
			// MinimizeNotificationBar handler, the same path that other senders use.
			_mediator.NotifyColleagues(MediatorToken.MinimizeNotificationBar);
		}

        /// <summary>Collapses the panel, after its own minimize button and after "Remove all".</summary>
        private void MinimizeNotificationBar(object obj, object obj2) {
            _mediator.NotifyColleagues(MediatorToken.MinimizeNotificationBarControl);

			IsPanelExpanded = false;
		}

		private void AddNotification(object obj, object obj2) {
            Notification notification;
            try {
                notification = (Notification)obj;

                // Casting null succeeds, so null is caught here; a non-Notification object throws
                // InvalidCastException instead, and both cases end in the log below.
                if (notification == null) {
                    throw new NullReferenceException((string)App.Current.Resources["AntiLogger.Messages.Errors.Notifications.NullNotification"]);
                }

                _dispatcher.Invoke(new Action(() => {
                    // Duplicates are found by Id, not by reference: with ids 1 and 2 listed,
                    // another id 2 is not added, yet the counter is still recomputed and the
                    // object is still marked below.
                    if (Notifications.Count == 0 || Notifications.All(x => x.Id != notification.Id)) {
                        // The handler is attached only to notifications that actually join the
                        // list.
                        notification.PropertyChanged += notificationChanged;
                        Notifications.Add(notification);
                    }
                    UpdateNotificationCounter(null, null);
                }));

                // MarkNotification sets IsRead to false, so a new or repeated notification counts
                // as unread, and notificationChanged persists that write for listed objects.
                _mediator.NotifyColleagues(MediatorToken.MarkNotification, notification);
            }
            catch (Exception e) {
                _log?.Error("Error while adding notification to panel", e);
            }
		}

        /// <summary>The updated notification is a new object with a listed one's id: it takes that one's place.</summary>
        private void UpdateNotification(object arg1, object arg2) {
            // Removal runs on the UI thread before AddNotification, so the replacement passes the
            // Id duplicate check and gets a fresh handler; without it the new object would be
            // dropped as a duplicate.
            _dispatcher.Invoke(new Action(() => {
                Notification listed = Notifications.FirstOrDefault(x => x.Id == (arg1 as Notification)?.Id);
                if (listed != null) {
                    listed.PropertyChanged -= notificationChanged;
                    Notifications.Remove(listed);
                }
            }));
            AddNotification(arg1, arg2);
        }

        private void RemoveNotification(object obj, object obj2) {
            try {
                Notification notification = (Notification)obj;

                if (notification == null) {
                    throw new NullReferenceException((string)App.Current.Resources["AntiLogger.Messages.Errors.Notifications.NullNotification"]);
                }

                // Marking it read first persists that state and recomputes the count while it is
                // still listed, so it no longer counts as unread.
                _mediator.NotifyColleagues(MediatorToken.UnmarkNotification, notification);
                // Unlike add and update, this runs on the calling thread without the dispatcher,
                // and it finds the item by the collection's equality for Notification rather than
                // by an Id search.
                Notifications.Remove(notification);
            } catch (Exception e) {
                _log?.Error("Error while removing notification from panel", e);
            }
        }

		private void MarkNotification(object obj, object obj2) {
            // Marking here means unread: IsRead becomes false, and the counter is refreshed
            // through the mediator rather than directly.
            if (obj == null) {
                _log?.Warn("Could not mark notification as unread. Parameter must contain a notification object.");
                return;
            }
            ((Notification)obj).IsRead = false;
            _mediator.NotifyColleagues(MediatorToken.UpdateNotificationCounter);
        }

        private void UnmarkNotification(object obj, object obj2) {
            // This is the reverse of MarkNotification: IsRead becomes true, and it is persisted
            // and recounted the same way.
            if (obj == null) {
                _log?.Warn("Could not mark notification as read. Parameter must contain a notification object.");
                return;
            }
            ((Notification)obj).IsRead = true;
            _mediator.NotifyColleagues(MediatorToken.UpdateNotificationCounter);
        }

		private void RemoveAllNotifications(object obj, object obj2) {
            try {
                // After Clear no item is unread, so the recount sets the counter to 0.
                Notifications.Clear();
                UpdateNotificationCounter(null, null);
            } catch (Exception e) {
                _log?.Error("Error while removing all notification from panel", e);
            }
        }
	}
}
