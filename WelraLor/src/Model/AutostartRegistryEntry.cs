/*
 * Manages a value under the Windows Run key that starts a program at logon. The value is stored in
 * HKEY_LOCAL_MACHINE for all users and in HKEY_CURRENT_USER otherwise. The constructor picks the
 * hive and fixes the value name and the arguments. IsAutostartEnabled, CreateEntry and DeleteEntry
 * each open the Run key themselves, act on that one value and close the key in a finally block.
 */
using System;
using System.Security;
using WelraLor.Interface;
using AbCommons.Helper;
using AbCommons.Models;
using Microsoft.Win32;

namespace WelraLor.Model
{
    public class AutostartRegistryEntry : IAutostartEntry
    {
        private readonly RegistryKey _registryRoot;
        private readonly string      _name;
        private readonly string      _path;
        private readonly string      _arguments;
        private readonly string      _registryPath = @"Software\Microsoft\Windows\CurrentVersion\Run";

        public AutostartRegistryEntry(AppInformation appInformation, string name, string path, string arguments = null, bool allUsers = false)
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

            // An all-users entry is written under HKEY_LOCAL_MACHINE, so it is refused without
            // administrator rights.
            if (!ApplicationContextHelper.IsAdministrator() && allUsers)
            {
                throw new SecurityException("To add an AutostartRegistryEntry for all users the program needs admin rights");
            }

            // The stored arguments always end with -autorun. Null or empty input becomes
            // "-autorun", and "/silent" becomes "/silent -autorun".
            if (string.IsNullOrEmpty(arguments))
            {
                arguments = "-autorun";
            }
            else
            {
                arguments += " -autorun";
            }

            if (allUsers)
            {
                _registryRoot = Registry.LocalMachine;
            }
            else
            {
                _registryRoot = Registry.CurrentUser;
            }

            // The value name is the name, an underscore and the app id, so two apps that use the
            // same name get separate Run values.
            _name      = name + "_" + appInformation.AppId;
            _path      = path;
            _arguments = arguments;
        }

        public bool IsAutostartEnabled
        {
            get
            {
                // Opening without the writable flag gives read-only access, which is enough for a
                // lookup. A missing Run key comes back as null and is reported as an exception,
                // not as false.
                var key = _registryRoot.OpenSubKey(_registryPath);

                if (key == null)
                {
                    throw new NullReferenceException($"RegistryKey {_registryRoot}\\{_registryPath} is null");
                }

                try
                {
                    return key.GetValue(_name) != null;
                }
                finally
                {
                    key.Close();
                }
            }
        }

        public void CreateEntry()
        {
            var key = _registryRoot.OpenSubKey(_registryPath, true);

            if (key == null)
            {
                throw new NullReferenceException($"RegistryKey {_registryRoot}\\{_registryPath} is null");
            }

            try
            {
                // An existing value is left unchanged. A new path or new arguments are only
                // written after the entry is deleted and created again.
                if (key.GetValue(_name) == null)
                {
                    var runValue = "\"" + _path + "\"";
                    if (!string.IsNullOrWhiteSpace(_arguments))
                    {
                        // The path is quoted and the arguments follow it as they are, e.g.
                        // "C:\My Apps\app.exe" /silent -autorun, so each is seen separately.
                        runValue += " " + _arguments;
                    }

                    key.SetValue(_name, runValue);
                }
            }
            finally
            {
                key.Close();
            }
        }

        public void DeleteEntry()
        {
            var key = _registryRoot.OpenSubKey(_registryPath, true);

            if (key == null)
            {
                throw new NullReferenceException($"RegistryKey {_registryRoot}\\{_registryPath} is null");
            }

            try
            {
                // RegistryKey.DeleteValue(string) throws when the value does not exist, so this
                // check makes deleting a missing entry do nothing.
                if (key.GetValue(_name) != null)
                {
                    key.DeleteValue(_name);
                }
            }
            finally
            {
                key.Close();
            }
        }
    }
}
