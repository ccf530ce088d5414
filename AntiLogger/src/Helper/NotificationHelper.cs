using System;
using System.Collections.Generic;
using System.Linq;
using AbCommons.Models;
using AbDefault;
using AbLog.Commons.Interfaces;
using AntiLogger.Model.Mediator;
using AntiLoggerGlobal.Enums;
using AntiLoggerGlobal.Helper;
using AntiLoggerGlobal.Models;

namespace AntiLogger.Helper
{
    /// <summary>The notifications of the notification panel, stored as JSON.</summary>
    public class NotificationHelper
    {
        private const string _fileName = "notifications.json";
        private static readonly object _lock = new object();

        /// <summary>Looks up the text of a resource key; the program's language, unless a test sets another.</summary>
        internal static Func<string, string> Translate = key => AbstractApplication.Language.GetTranslation(key);

        private readonly IAbLog _log;
        private readonly AppInformation _appInfo;

        public NotificationHelper(IAbLog log, AppInformation appInfo)
        {
            _log = log;
            _appInfo = appInfo;
        }

        public List<Notification> GetNotifications()
        {
            lock (_lock)
            {
                return StorageHelper.Load<List<Notification>>(_appInfo, _fileName, _log) ?? new List<Notification>();
            }
        }

        /// <summary>Stores the notification in place of the one with its id, or as a new one.</summary>
        public void UpdateNotification(Notification notification)
        {
            Change(list =>
            {
                int index = list.FindIndex(x => x.Id == notification.Id);
                if (index < 0)
                {
                    list.Add(notification);
                }
                else
                {
                    list[index] = notification;
                }
            });
        }

        public void RemoveNotification(Notification notification)
        {
            Change(list => list.RemoveAll(x => x.Id == notification.Id));
        }

        public void RemoveAllNotifications()
        {
            Change(list => list.Clear());
        }

        /// <summary>
        /// Keeps one notification a day with the number of open threats: the first call of a day
        /// adds it and sends AddNotification, later calls update it and send UpdateNotification.
        /// </summary>
        public void AddDailyNotification(List<ThreatEntry> threats)
        {
            int count = threats.Count(x => x.Status != ThreatStatus.NoExtensionPresent);
            string title = Translate("AntiLogger.Notifications.Threats.Title");
            string description = count == 0
                ? Translate("AntiLogger.Notifications.Threats.Zero.Description")
                : string.Format(Translate("AntiLogger.Notifications.Threats.Description"), count);

            Notification daily = null;
            bool isNew = false;
            // One read and one write: today's notification is found and changed in the stored list.
            Change(list =>
            {
                daily = list.FirstOrDefault(x => x.Date.Date == DateTime.Today && x.Title == title);
                isNew = daily == null;
                if (isNew)
                {
                    daily = new Notification { Id = Guid.NewGuid(), Title = title };
                    list.Add(daily);
                }
                daily.Description = description;
                daily.Date = DateTime.Now;
                daily.IsRead = false;
            });

            Mediator.Instance.NotifyColleagues(isNew ? MediatorToken.AddNotification : MediatorToken.UpdateNotification, daily);
        }

        private void Change(Action<List<Notification>> change)
        {
            lock (_lock)
            {
                var notifications = GetNotifications();
                change(notifications);
                StorageHelper.Save(_appInfo, _fileName, notifications, _log);
            }
        }
    }
}
