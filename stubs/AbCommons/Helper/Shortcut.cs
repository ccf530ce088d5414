// Stand-in for the maker's commons library (AbCommons): writes a .lnk file through the WScript.Shell COM object (Windows only).
using System;
using System.Reflection;
using System.Runtime.InteropServices;

namespace AbCommons.Helper
{
    public class Shortcut
    {
        private readonly string _targetPath;

        public Shortcut(string targetPath)
        {
            _targetPath = targetPath;
        }

        public string Arguments { get; set; }

        public string WorkingDirectory { get; set; }

        public void Save(string lnkFilePath)
        {
            var shellType = Type.GetTypeFromProgID("WScript.Shell") ?? throw new PlatformNotSupportedException("WScript.Shell is not available");
            var shell = Activator.CreateInstance(shellType);
            object link = null;
            try
            {
                link = shellType.InvokeMember("CreateShortcut", BindingFlags.InvokeMethod, null, shell, new object[] { lnkFilePath });
                var linkType = link.GetType();
                linkType.InvokeMember("TargetPath", BindingFlags.SetProperty, null, link, new object[] { _targetPath });
                linkType.InvokeMember("Arguments", BindingFlags.SetProperty, null, link, new object[] { Arguments ?? "" });
                linkType.InvokeMember("WorkingDirectory", BindingFlags.SetProperty, null, link, new object[] { WorkingDirectory ?? "" });
                linkType.InvokeMember("Save", BindingFlags.InvokeMethod, null, link, null);
            }
            finally
            {
                if (link != null)
                {
                    Marshal.FinalReleaseComObject(link);
                }
                Marshal.FinalReleaseComObject(shell);
            }
        }
    }
}
