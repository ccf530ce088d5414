/*
 * Manages a shortcut in a Windows startup folder that launches a program with an added -autorun
 * argument. The constructor fixes the folder, the shortcut's file name and the arguments once.
 * CreateEntry, DeleteEntry and IsAutostartEnabled then all find the shortcut by the same full path
 * through IsLinkExisting. As a result, creating an existing shortcut or deleting a missing one
 * does nothing.
 */
using System;
using System.IO;
using System.Linq;
using System.Security;
using WelraLor.Interface;
using AbCommons.Helper;
using AbCommons.Models;

namespace WelraLor.Model
{
    public class AutostartFolderEntry : IAutostartEntry
    {
        private readonly string _autoRunFolder;
        private readonly string _fileName;
        private readonly string _path;
        private readonly string _arguments;
        private readonly string _workingDirectory;

        public AutostartFolderEntry(AppInformation appInformation, string name, string path, string arguments = null, string workingDirectory = null, bool allUsers = false)
        {
            if (appInformation == null)
            {
                throw new ArgumentNullException(nameof(appInformation));
            }

            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException(nameof(name));
            }

            if (string.IsNullOrEmpty(path))
            {
                throw new ArgumentNullException(nameof(path));
            }

            // Writing to the all-users startup folder requires administrator rights; per-user
            // entries skip this check.
            if (!ApplicationContextHelper.IsAdministrator() && allUsers)
            {
                throw new SecurityException("To add an AutostartFolderEntry for all users the program needs admin rights");
            }

            if (string.IsNullOrEmpty(arguments))
            {
                arguments = "-autorun";
            }
            else
            {
                arguments += " -autorun";
            }

            // The app id keeps shortcuts of different apps apart. For example, name "Tool" with
            // app id "7" gives "Tool_7.lnk".
            _fileName         = name + "_" + appInformation.AppId + ".lnk";
            _path             = path;
            _arguments        = arguments;
            _workingDirectory = workingDirectory;
            // CommonStartup is the default and is replaced by the per-user Startup folder when
            // allUsers is false.
            _autoRunFolder    = Environment.GetFolderPath(Environment.SpecialFolder.CommonStartup);

            if (!allUsers)
            {
                _autoRunFolder = Environment.GetFolderPath(Environment.SpecialFolder.Startup);
            }

            // Failing here stops the later Directory.GetFiles calls from running against a missing
            // folder.
            if (string.IsNullOrEmpty(_autoRunFolder) || !Directory.Exists(_autoRunFolder))
            {
                var specialFolderName = allUsers ? "CommonStartup" : "Startup";
                throw new DirectoryNotFoundException("The Environment special folder for " + specialFolderName + " could not be found!");
            }
        }

        public bool IsAutostartEnabled
        {
            get { return IsLinkExisting(); }
        }

        public void CreateEntry()
        {
            if (IsLinkExisting())
            {
                return;
            }

            var shortcut = new Shortcut(_path);
            if (!string.IsNullOrEmpty(_arguments))
            {
                shortcut.Arguments = _arguments;
            }

            if (!string.IsNullOrEmpty(_workingDirectory))
            {
                shortcut.WorkingDirectory = _workingDirectory;
            }

            shortcut.Save(Path.Combine(_autoRunFolder, _fileName));
        }

        public void DeleteEntry()
        {
            if (!IsLinkExisting())
            {
                return;
            }

            // The file is found again with the same full-path match that IsLinkExisting uses.
            // First throws only if the shortcut disappears between the two lookups.
            File.Delete(Directory.GetFiles(_autoRunFolder).First(p => p.Equals(Path.Combine(_autoRunFolder, _fileName))));
        }

        private bool IsLinkExisting()
        {
            // Directory.GetFiles returns paths built from the folder plus the file name, so an
            // exact match against Path.Combine finds the shortcut. Equals is ordinal and
            // case-sensitive, so a file with the same name in different casing is not counted.
            if (Directory.GetFiles(_autoRunFolder).Count(p => p.Equals(Path.Combine(_autoRunFolder, _fileName))) > 0)
            {
                return true;
            }

            return false;
        }
    }
}
