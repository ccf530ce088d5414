using System;
using System.IO;
using AbCommons.Models;
using AntiLoggerGlobal.Helper;

namespace AntiLogger.Tests.Global
{
    /// <summary>An AppInformation of its own, so the per-user state of a test lands in a folder removed with it.</summary>
    public sealed class TestAppData : IDisposable
    {
        public AppInformation AppInfo { get; } = new AppInformation { AppId = "1", CompanyName = "AntiLoggerTests", AppName = Guid.NewGuid().ToString("N") };

        public void Dispose()
        {
            string folder = StorageHelper.GetStorageFolder(AppInfo);
            if (Directory.Exists(folder))
            {
                Directory.Delete(folder, true);
            }
        }
    }
}
