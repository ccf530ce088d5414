/*
 * Builds the three kinds of autostart entry (scheduled task, Run registry value, startup-folder
 * shortcut) after a shared argument check, so bad input fails before any entry object exists. Each
 * Get method runs ValidateParameters first and then passes its arguments to the matching
 * constructor, which repeats the same checks and adds its own administrator-rights tests. Only the
 * task scheduler path uses a start trigger or a time trigger. The registry and folder paths pass
 * UserLogin and false, so the time-trigger rule can never fail for them.
 */
using System;
using WelraLor.Enum;
using WelraLor.Interface;
using WelraLor.Model;
using AbCommons.Models;

namespace WelraLor
{
    public static class AutostartEntryFactory
    {
        public static AutostartTaskSchedulerEntry GetAutostartTaskSchedulerEntry(AppInformation appInformation, string name, string path, string arguments = null,
                                                                                 string workingDirectory = null, string description = null, StartTrigger startTrigger = StartTrigger.UserLogin,
                                                                                 bool allUsers = false, bool highestRights = false, TimeSpan? delay = null, ITimeTrigger timeTrigger = null)
        {
            ValidateParameters(appInformation, name, path, arguments, startTrigger, allUsers, highestRights, timeTrigger);

            // The company name from appInformation becomes the task folder, so every task created
            // here for one app goes into that folder. Callers of this method cannot choose a
            // different folder.
            return new AutostartTaskSchedulerEntry(appInformation, name, path, appInformation.CompanyName, arguments, workingDirectory, description,
                                                   startTrigger, allUsers, highestRights, delay, timeTrigger);
        }

        public static AutostartRegistryEntry GetAutostartRegistryEntry(AppInformation appInformation, string name, string path, string arguments = null,
                                                                       bool allUsers = false)
        {
            ValidateParameters(appInformation, name, path, arguments, StartTrigger.UserLogin, allUsers, false);

            return new AutostartRegistryEntry(appInformation, name, path, arguments, allUsers);
        }

        public static AutostartFolderEntry GetAutostartFolderEntry(AppInformation appInformation, string name, string path, string arguments = null,
                                                                   string workingDirectory = null, bool allUsers = false)
        {
            ValidateParameters(appInformation, name, path, arguments, StartTrigger.UserLogin, allUsers, false);

            return new AutostartFolderEntry(appInformation, name, path, arguments, workingDirectory, allUsers);
        }

        static void ValidateParameters(AppInformation appInformation, string name, string path, string arguments, StartTrigger startTrigger, bool allUsers,
                                       bool highestRights, ITimeTrigger timeTrigger = null)
        {
            if (appInformation == null)
            {
                throw new ArgumentNullException(nameof(appInformation));
            }

            // Empty strings are rejected as well as null, and both cases raise
            // ArgumentNullException rather than ArgumentException.
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException(nameof(name));
            }

            if (string.IsNullOrEmpty(path))
            {
                throw new ArgumentNullException(nameof(path));
            }

            // A TimeBased trigger with no time trigger has nothing to schedule, so it fails here.
            // Other triggers ignore timeTrigger.
            if (startTrigger == StartTrigger.TimeBased && timeTrigger == null)
            {
                throw new ArgumentNullException(nameof(timeTrigger), "TimeTrigger has to be set, if startTrigger is StartTrigger.TimeBased");
            }
        }
    }
}
