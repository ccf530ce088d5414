/*
 * Describes one Windows scheduled task that starts a program at boot, at user logon or on a time
 * trigger. The class hands this task to TaskScheduler to create it, query it, delete it or read
 * its next run time. The constructor checks the inputs and the required rights once and stores
 * everything in readonly fields. Every later call identifies the task by the same name and folder
 * pair.
 */
using System;
using System.Security;
using WelraLor.Enum;
using WelraLor.Interface;
using AbCommons.Helper;
using AbCommons.Models;

namespace WelraLor.Model
{
    public class AutostartTaskSchedulerEntry : IAutostartEntry
    {
        private readonly string           _name;
        private readonly string           _folder;
        private readonly StartTrigger     _startTrigger;
        private readonly string           _path;
        private readonly string           _arguments;
        private readonly string           _workingDirectory;
        private readonly string           _description;
        private readonly bool             _allUsers;
        private readonly bool             _highestRights;
        private readonly TimeSpan?        _delay;
        private readonly string           _author;
        private readonly ITimeTrigger     _timeTrigger;
        /// <summary>
        /// The folder is passed unchanged to every TaskScheduler call, so creating, checking and
        /// deleting a task all use the same value.
        /// </summary>
        public AutostartTaskSchedulerEntry(AppInformation appInformation, string name, string path, string folder = null, string arguments = null, string workingDirectory = null,
                                           string description = null, StartTrigger startTrigger = StartTrigger.UserLogin, bool allUsers = false, bool highestRights = false,
                                           TimeSpan? delay = null, ITimeTrigger timeTrigger = null)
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

            if (startTrigger == StartTrigger.TimeBased && timeTrigger == null)
            {
                throw new ArgumentNullException(nameof(timeTrigger), "TimeTrigger has to be set, if startTrigger is StartTrigger.TimeBased");
            }

            // Boot tasks, all-users tasks and highest-rights tasks each require administrator
            // rights. Each condition is tested separately, so the first one that fails decides the
            // message.
            if (!ApplicationContextHelper.IsAdministrator() && startTrigger == StartTrigger.Boot)
            {
                throw new SecurityException("To add a task that will be started at boot time admin rights are needed");
            }

            if (!ApplicationContextHelper.IsAdministrator() && allUsers)
            {
                throw new SecurityException("To add a task for all users the program needs admin rights");
            }

            if (!ApplicationContextHelper.IsAdministrator() && highestRights)
            {
                throw new SecurityException("To add a task with highest rights the program needs admin rights");
            }

            if (string.IsNullOrEmpty(arguments))
            {
                arguments = "-autorun";
            }
            else
            {
                arguments += " -autorun";
            }

            // Adding the app id keeps same-named tasks of different apps apart. The app name is
            // recorded as the task's author.
            _name             = name + "_" + appInformation.AppId;
            _folder           = folder;
            _startTrigger     = startTrigger;
            _path             = path;
            _arguments        = arguments;
            _workingDirectory = workingDirectory;
            _description      = description;
            _allUsers         = allUsers;
            _highestRights    = highestRights;
            _delay            = delay;
            _author           = appInformation.AppName;
            _timeTrigger      = timeTrigger;
        }

        public bool IsAutostartEnabled
        {
            get { return TaskScheduler.IsTaskExisting(_name, _folder); }
        }

        public void CreateEntry()
        {
            // The three checks are independent, but one trigger value matches at most one of them,
            // so each call adds at most one task. Unlike the other entry types, no existence check
            // is made first.
            if (_startTrigger == StartTrigger.Boot)
            {
                // Boot and time-based tasks are created without _allUsers; only the logon task
                // receives that value.
                TaskScheduler.AddBootTask(_name, _folder, _author, _description, _path, _arguments, _workingDirectory, _highestRights, _delay);
            }

            if (_startTrigger == StartTrigger.UserLogin)
            {
                TaskScheduler.AddUserLoginTask(_name, _folder, _author, _description, _path, _arguments, _workingDirectory, _highestRights, _allUsers, _delay);
            }

            if (_startTrigger == StartTrigger.TimeBased)
            {
                TaskScheduler.AddTimeBasedTask(_name, _folder, _author, _description, _path, _arguments, _workingDirectory, _highestRights, _delay, _timeTrigger);
            }
        }

        public void DeleteEntry()
        {
            // Checking for the task first means deleting a task that does not exist does nothing.
            if (IsAutostartEnabled)
            {
                TaskScheduler.DeleteTask(_name, _folder);
            }
        }

        /// <summary>
        /// Returns whatever TaskScheduler reports for this task's name and folder. The result is
        /// nullable.
        /// </summary>
        public DateTime? GetNextRun()
        {
            return TaskScheduler.GetNextRun(_name, _folder);
        }
    }
}
