using System;
using AbCommons.Models;
using WelraLor;
using WelraLor.Enum;
using Xunit;

namespace AntiLogger.Tests.WelraLor
{
    public class AutostartEntryFactoryTests
    {
        /// <summary>
        /// A complete AppInformation, so each call below lacks exactly one argument.
        /// </summary>
        private static readonly AppInformation AppInfo = new AppInformation { AppId = "1", AppName = "AntiLogger", CompanyName = "Tests" };

        [Fact]
        public void FactoryRejectsMissingArgumentsBeforeAnyEntryExists()
        {
            // ParamName is checked, so each call must fail on the argument it leaves out.
            Assert.Equal("appInformation", Assert.Throws<ArgumentNullException>(() => AutostartEntryFactory.GetAutostartRegistryEntry(null, "AntiLogger", "/app/AntiLogger.exe")).ParamName);
            // An empty name is rejected just like null.
            Assert.Equal("name", Assert.Throws<ArgumentNullException>(() => AutostartEntryFactory.GetAutostartFolderEntry(AppInfo, "", "/app/AntiLogger.exe")).ParamName);
            Assert.Equal("path", Assert.Throws<ArgumentNullException>(() => AutostartEntryFactory.GetAutostartRegistryEntry(AppInfo, "AntiLogger", null)).ParamName);
            // A time-based trigger requires timeTrigger, and leaving it out throws.
            Assert.Equal("timeTrigger", Assert.Throws<ArgumentNullException>(() =>
                AutostartEntryFactory.GetAutostartTaskSchedulerEntry(AppInfo, "AntiLogger", "/app/AntiLogger.exe", startTrigger: StartTrigger.TimeBased)).ParamName);
        }
    }
}
