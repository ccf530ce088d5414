using System;
using System.IO;
using AbLog.Commons.Interfaces;
using Xunit;

// The browser tests point process-wide environment variables at their own folders.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AntiLogger.Tests
{
    /// <summary>A temporary folder, removed again with the test.</summary>
    public sealed class TempFolder : IDisposable
    {
        public TempFolder()
        {
            // The GUID in the name gives every test its own folder, so parallel or leftover runs
            // never share files.
            Path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "antilogger-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path);
            Log = new FileLog(System.IO.Path.Combine(Path, "test.log"));
        }

        public string Path { get; }

        public IAbLog Log { get; }

        public string Combine(params string[] parts) => System.IO.Path.Combine(Path, System.IO.Path.Combine(parts));

        public string Write(string relativePath, string content)
        {
            string fullPath = Combine(relativePath);
            Directory.CreateDirectory(System.IO.Path.GetDirectoryName(fullPath));
            File.WriteAllText(fullPath, content);
            return fullPath;
        }

        public void Dispose()
        {
            try
            {
                // Deletes recursively. An IOException, such as a file still held open, is
                // swallowed so that cleanup never fails the test.
                Directory.Delete(Path, true);
            }
            catch (IOException)
            {
            }
        }
    }
}
