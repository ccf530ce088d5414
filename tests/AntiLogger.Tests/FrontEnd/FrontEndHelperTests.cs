using System;
using System.Collections.Generic;
using System.Linq;
using AntiLogger.Helper;
using AntiLogger.Model.Mediator;
using AntiLoggerGlobal.Enums;
using AntiLoggerGlobal.Models;
using AntiLogger.Tests.Global;
using Xunit;

namespace AntiLogger.Tests.FrontEnd
{
    public class FrontEndHelperTests
    {
        /// <summary>
        /// Each step uses a new helper, so every check reads stored data rather than one instance's
        /// memory.
        /// </summary>
        [Fact]
        public void IgnoreAndBlockListsKeepOneEntryPerPathAcrossHelpers()
        {
            using var appData = new TestAppData();
            var ignored = new ThreatEntry { Name = "logger", Path = @"C:\Tools\logger.exe", Status = ThreatStatus.Ignored, DbInfos = new List<DbServiceInfo> { new DbServiceInfo { Classification = "high" } } };
            new IgnorelistHelper(appData.AppInfo, null).Add(ignored);
            // Same path with different case: the second Add replaces the first, so paths compare
            // case-insensitively.
            new IgnorelistHelper(appData.AppInfo, null).Add(new ThreatEntry { Name = "again", Path = @"c:\tools\LOGGER.exe" });
            var blockDate = new DateTime(2026, 12, 1, 9, 30, 0);
            // The blocked entry is built from the ignored one and must keep its DbInfos; the
            // assert checks the "high" classification.
            new BlocklistHelper(appData.AppInfo, null).Add(new BlockedEntry(ignored) { Status = ThreatStatus.Blocked, BlockDate = blockDate, BlockedFilename = ignored.Path + ".antilogger.blocked" });

            var ignoreList = new IgnorelistHelper(appData.AppInfo, null).GetList();
            Assert.Equal("again", Assert.Single(ignoreList).Name);
            var blocked = Assert.Single(new BlocklistHelper(appData.AppInfo, null).GetBlockedEntries());
            Assert.Equal((blockDate, @"C:\Tools\logger.exe.antilogger.blocked", ThreatStatus.Blocked, "high"), (blocked.BlockDate, blocked.BlockedFilename, blocked.Status, blocked.DbInfos[0].Classification));

            // Removing through the first entry also clears its replacement, because they share the
            // path.
            new IgnorelistHelper(appData.AppInfo, null).Remove(ignored);
            Assert.Empty(new IgnorelistHelper(appData.AppInfo, null).GetList());
        }

        [Fact]
        public void NotificationsAreStoredUpdatedRemovedAndTheDailyOneIsAddedOnceADay()
        {
            using var appData = new TestAppData();
            // Only the threats description key is given a {0} slot; every other key comes back
            // unchanged.
            NotificationHelper.Translate = key => key.EndsWith("Threats.Description") ? "{0} open" : key;
            var sent = new List<MediatorToken>();
            Mediator.Instance.Register(MediatorToken.AddNotification, (n, _) => sent.Add(MediatorToken.AddNotification));
            Mediator.Instance.Register(MediatorToken.UpdateNotification, (n, _) => sent.Add(MediatorToken.UpdateNotification));
            var helper = new NotificationHelper(null, appData.AppInfo);
            var other = new Notification { Id = Guid.NewGuid(), Title = "Whitelist", Date = DateTime.Now.AddDays(-1) };
            helper.UpdateNotification(other);

            var threat = new ThreatEntry { Path = "a.exe" };
            var placeholder = new ThreatEntry { Path = "none", Status = ThreatStatus.NoExtensionPresent };
            // The second call on the same day updates the daily notification instead of adding
            // one, so the last two tokens sent are Add and then Update.
            helper.AddDailyNotification(new List<ThreatEntry> { threat, placeholder });
            helper.AddDailyNotification(new List<ThreatEntry> { threat, threat, placeholder });

            // The description counts both copies of the threat but not the NoExtensionPresent
            // entry, which gives "2 open".
            var daily = new NotificationHelper(null, appData.AppInfo).GetNotifications().Single(n => n.Id != other.Id);
            Assert.Equal("2 open", daily.Description);
            Assert.False(daily.IsRead);
            Assert.Equal(new[] { MediatorToken.AddNotification, MediatorToken.UpdateNotification }, sent.TakeLast(2));

            other.IsRead = true;
            helper.UpdateNotification(other);
            Assert.True(helper.GetNotifications().Single(n => n.Id == other.Id).IsRead);
            helper.RemoveNotification(daily);
            Assert.Equal(other.Id, Assert.Single(helper.GetNotifications()).Id);
            helper.RemoveAllNotifications();
            Assert.Empty(helper.GetNotifications());
        }
    }
}
