/*
 * Creates, finds, deletes and queries Windows Task Scheduler tasks through the
 * Microsoft.Win32.TaskScheduler wrapper library. The three public Add methods check the name, path
 * and admin rights. They then build a boot, logon or converted time trigger plus an ExecAction and
 * hand both to AddTask. AddTask does nothing when GetTask already finds the name; otherwise it
 * fills a new definition, resolves or creates the folder, and registers it. IsTaskExisting,
 * GetNextRun and DeleteTask resolve the folder the same way, with an empty or whitespace folder
 * meaning the root. Every method that touches the scheduler opens and disposes its own
 * TaskService, so no connection or state is shared between calls.
 */
using System;
using System.Linq;
using System.Security;
using System.Security.Principal;
using System.Text.RegularExpressions;
using WelraLor.Enum;
using WelraLor.Interface;
using WelraLor.Model.TimeTriggers;
using AbCommons.Helper;
using Microsoft.Win32.TaskScheduler;
using Action = Microsoft.Win32.TaskScheduler.Action;
using DaysOfTheWeek = Microsoft.Win32.TaskScheduler.DaysOfTheWeek;
using Task = Microsoft.Win32.TaskScheduler.Task;

// ReSharper disable ExplicitCallerInfoArgument

namespace WelraLor.Model
{
    /// <summary>
    /// The TaskScheduler is a helper class that manages tasks in the Microsoft task scheduler
    /// </summary>
    public static class TaskScheduler
    {
        #region Public Methods

        /// <summary>
        /// Exists only when exactly one task in the folder matches the name.
        /// </summary>
        public static bool IsTaskExisting(string name, string folder)
        {
            // Relies entirely on GetTask, so a null or whitespace name throws
            // ArgumentNullException here instead of returning false.
            return GetTask(name, folder) != null;
        }

        /// <summary>
        /// NextRunTime is read from the task GetTask found, and the null-conditional turns a
        /// missing or ambiguous task into a null result.
        /// </summary>
        public static DateTime? GetNextRun(string name, string folder)
        {
            var task = GetTask(name, folder);
            return task?.NextRunTime;
        }

        /// <summary>
        /// A missing folder makes this do nothing; false tells the wrapper not to throw when the
        /// task is absent.
        /// </summary>
        public static void DeleteTask(string name, string folder)
        {
            // Whitespace counts as missing too, so a name like "  " throws ArgumentNullException
            // even though it is not null.
            if (string.IsNullOrWhiteSpace(name))
            {
                throw new ArgumentNullException(nameof(name));
            }

            using (var taskService = new TaskService())
            {
                TaskFolder taskFolder;
                // The same root-or-named folder rule is used in AddTask and GetTask, so all three
                // agree on where a task without a folder lives.
                if (string.IsNullOrWhiteSpace(folder))
                {
                    taskFolder = taskService.RootFolder;
                }
                else
                {
                    // The folder is only looked up here and never created, unlike in AddTask.
                    taskFolder = taskService.GetFolder(folder);
                }

                // The task is removed by its exact name in that folder, while lookups in GetTask
                // go through an anchored regex.
                taskFolder?.DeleteTask(name, false);
            }
        }

        public static void AddBootTask(string name, string folder, string author, string description, string path, string arguments, string workingDirectory,
                                       bool higherRights, TimeSpan? delay)
        {
            // This check is stricter than the entry constructors, which use IsNullOrEmpty; a path
            // of "   " passes there and fails here only when CreateEntry runs.
            if (string.IsNullOrWhiteSpace(name))
            {
                throw new ArgumentException("name null or whitespace");
            }

            if (string.IsNullOrWhiteSpace(path))
            {
                throw new ArgumentException("pathToExe null or whitespace");
            }

            // Boot tasks always require admin, whatever the run level or user scope.
            if (!ApplicationContextHelper.IsAdministrator())
            {
                throw new SecurityException("To add a task that will be started at boot time admin rights are needed");
            }


            // Delay on a boot trigger is a fixed wait after startup; for example, a delay of 30
            // seconds starts the program 30 seconds after boot.
            var trigger = new BootTrigger();
            if (delay.HasValue)
            {
                trigger.Delay = delay.Value;
            }

            // When called from AutostartTaskSchedulerEntry, the arguments already end with
            // -autorun and are passed on unchanged.
            var action = new ExecAction(path, arguments, workingDirectory);

            // AddTask is called without the last argument, so StartWhenAvailable keeps its default
            // of true.
            AddTask(name, folder, author, description, trigger, action, higherRights);
        }

        public static void AddUserLoginTask(string name, string folder, string author, string description, string path, string arguments, string workingDirectory,
                                            bool higherRights, bool allUsers, TimeSpan? delay)
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                throw new ArgumentException("name null or whitespace");
            }

            if (string.IsNullOrWhiteSpace(path))
            {
                throw new ArgumentException("pathToExe null or whitespace");
            }

            // These are the same rules as in the entry constructor: a caller without admin rights
            // may only add a task for the current user at the normal run level.
            if (!ApplicationContextHelper.IsAdministrator() && allUsers)
            {
                throw new SecurityException("To add a task for all users the program needs admin rights");
            }

            if (!ApplicationContextHelper.IsAdministrator() && higherRights)
            {
                throw new SecurityException("To add a task with highest rights the program needs admin rights");
            }


            var trigger = new LogonTrigger();
            if (!allUsers)
            {
                // Without a user id the logon trigger fires for any user; setting the current
                // account limits it to that user's logon.
                trigger.UserId = WindowsIdentity.GetCurrent().Name;
            }

            // As with boot tasks, the delay is a fixed wait, here counted from the user's logon.
            if (delay.HasValue)
            {
                trigger.Delay = delay.Value;
            }

            var action = new ExecAction(path, arguments, workingDirectory);

            AddTask(name, folder, author, description, trigger, action, higherRights);
        }

        public static void AddTimeBasedTask(string name, string folder, string author, string description, string path, string arguments, string workingDirectory,
                                            bool higherRights, TimeSpan? delay, ITimeTrigger timeTrigger)
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                throw new ArgumentException("name null or whitespace");
            }

            if (string.IsNullOrWhiteSpace(path))
            {
                throw new ArgumentException("pathToExe null or whitespace");
            }

            // The rights check runs before the null check, so a caller without admin rights who
            // asks for higher rights gets SecurityException even when timeTrigger is null.
            if (!ApplicationContextHelper.IsAdministrator() && higherRights)
            {
                throw new SecurityException("To add a task with highest rights the program needs admin rights");
            }

            if (timeTrigger == null)
            {
                throw new ArgumentNullException(nameof(timeTrigger), "For time based tasks the timeTrigger parameter have to be set");
            }

            // For time based tasks the trigger's own flag decides whether a missed run starts as
            // soon as possible, while boot and logon tasks use the default true.
            AddTask(name, folder, author, description, ConvertTrigger(timeTrigger, delay), new ExecAction(path, arguments, workingDirectory), higherRights,
                    timeTrigger.IfMissedRunAsSoonAsPossible);
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Maps a library time trigger to the matching scheduler trigger; delay becomes a random
        /// delay, not a fixed one as with boot and logon tasks. An unknown trigger type gives null.
        /// </summary>
        private static Trigger ConvertTrigger(ITimeTrigger timeTrigger, TimeSpan? delay)
        {
            // AddTimeBasedTask has already rejected a null trigger, so from there the null result
            // is reached only for a trigger type not handled below.
            if (timeTrigger != null)
            {
                if (timeTrigger is UniqueTimeTrigger)
                {
                    // A unique trigger becomes a one-shot TimeTrigger that fires once at Start.
                    var trigger = new TimeTrigger();
                    trigger.StartBoundary = timeTrigger.Start;
                    if (delay.HasValue)
                    {
                        trigger.RandomDelay = delay.Value;
                    }

                    return trigger;
                }
                else if (timeTrigger is DailyTimeTrigger dailyTimeTrigger)
                {
                    var trigger = new DailyTrigger();

                    // For recurring triggers, Start gives both the first run and the time of day;
                    // a Start at 02:30 makes every later run happen at 02:30.
                    trigger.StartBoundary = timeTrigger.Start;
                    // DaysInterval counts days between runs; for example, 2 runs every other day
                    // from Start.
                    trigger.DaysInterval  = dailyTimeTrigger.DaysInterval;

                    if (delay.HasValue)
                    {
                        trigger.RandomDelay = delay.Value;
                    }

                    return trigger;
                }
                else if (timeTrigger is WeeklyTimeTrigger weeklyTimeTrigger)
                {
                    var trigger = new WeeklyTrigger();

                    trigger.StartBoundary = timeTrigger.Start;
                    // WeeksInterval 1 runs every week on the chosen days, and 2 runs every other
                    // week.
                    trigger.WeeksInterval = weeklyTimeTrigger.WeeksInterval;
                    trigger.DaysOfWeek    = ConvertWeekDays(weeklyTimeTrigger.WeekDays);


                    if (delay.HasValue)
                    {
                        trigger.RandomDelay = delay.Value;
                    }

                    return trigger;
                }
                else if (timeTrigger is MonthlyTimeTrigger monthlyTimeTrigger)
                {
                    var trigger = new MonthlyTrigger();

                    trigger.StartBoundary        = timeTrigger.Start;
                    // The month flags are copied bit by bit, so a trigger set to January|July
                    // fires only in those two months.
                    trigger.MonthsOfYear         = ConvertMonth(monthlyTimeTrigger.Month);

                    if (monthlyTimeTrigger.DaysOfMonth == null || monthlyTimeTrigger.DaysOfMonth.Count == 0)
                    {
                        // An empty array means no fixed days, so the trigger relies on
                        // RunOnLastDayOfMonth alone.
                        trigger.DaysOfMonth = new int[0];
                    }
                    else
                    {
                        // The list is copied into a new array; for example, {1, 15} runs on the
                        // 1st and the 15th of each chosen month.
                        trigger.DaysOfMonth = monthlyTimeTrigger.DaysOfMonth.ToArray();
                    }

                    // This flag is set alongside DaysOfMonth, so {15} with RunOnLastDayOfMonth
                    // runs on the 15th and on the last day.
                    trigger.RunOnLastDayOfMonth  = monthlyTimeTrigger.RunOnLastDayOfMonth;

                    if (delay.HasValue)
                    {
                        trigger.RandomDelay = delay.Value;
                    }

                    return trigger;
                }
                else if (timeTrigger is MonthlyDayOfWeekTimeTrigger monthlyDoWTrigger)
                {
                    // The three filters combine; for example, MonthWeek.First with WeekDay.Monday
                    // and Month.All runs on the first Monday of every month.
                    var trigger = new MonthlyDOWTrigger();

                    trigger.StartBoundary = timeTrigger.Start;
                    trigger.MonthsOfYear  = ConvertMonth(monthlyDoWTrigger.Month);
                    trigger.DaysOfWeek    = ConvertWeekDays(monthlyDoWTrigger.WeekDays);
                    trigger.WeeksOfMonth  = ConvertMonthWeek(monthlyDoWTrigger.MonthWeek);

                    if (delay.HasValue)
                    {
                        trigger.RandomDelay = delay.Value;
                    }

                    return trigger;
                }
            }

            return null;
        }

        /// <summary>
        /// All is handled first because it maps to the combined AllDays value; otherwise each flag
        /// is copied bit by bit, e.g. Monday|Friday gives Monday|Friday, and no flags give 0.
        /// </summary>
        private static DaysOfTheWeek ConvertWeekDays(WeekDay weekdays)
        {
            if (weekdays == WeekDay.All)
            {
                return DaysOfTheWeek.AllDays;
            }

            DaysOfTheWeek daysOfTheWeek = 0;
            // Each day is tested as its own bit, so the WeekDay values need not share bit
            // positions with the library's DaysOfTheWeek.
            if ((weekdays & WeekDay.Monday) != 0)
            {
                daysOfTheWeek |= DaysOfTheWeek.Monday;
            }

            if ((weekdays & WeekDay.Tuesday) != 0)
            {
                daysOfTheWeek |= DaysOfTheWeek.Tuesday;
            }

            if ((weekdays & WeekDay.Wednesday) != 0)
            {
                daysOfTheWeek |= DaysOfTheWeek.Wednesday;
            }

            if ((weekdays & WeekDay.Thursday) != 0)
            {
                daysOfTheWeek |= DaysOfTheWeek.Thursday;
            }

            if ((weekdays & WeekDay.Friday) != 0)
            {
                daysOfTheWeek |= DaysOfTheWeek.Friday;
            }

            if ((weekdays & WeekDay.Saturday) != 0)
            {
                daysOfTheWeek |= DaysOfTheWeek.Saturday;
            }

            if ((weekdays & WeekDay.Sunday) != 0)
            {
                daysOfTheWeek |= DaysOfTheWeek.Sunday;
            }

            return daysOfTheWeek;
        }

        /// <summary>
        /// Same flag copy as the weekdays; Month.All maps straight to AllMonths.
        /// </summary>
        private static MonthsOfTheYear ConvertMonth(Month month)
        {
            if (month == Month.All)
            {
                return MonthsOfTheYear.AllMonths;
            }

            // An empty Month gives no months at all, the same way an empty WeekDay gives no days.
            MonthsOfTheYear monthsOfTheYear = 0;
            if ((month & Month.January) != 0)
            {
                monthsOfTheYear |= MonthsOfTheYear.January;
            }

            if ((month & Month.February) != 0)
            {
                monthsOfTheYear |= MonthsOfTheYear.February;
            }

            if ((month & Month.March) != 0)
            {
                monthsOfTheYear |= MonthsOfTheYear.March;
            }

            if ((month & Month.April) != 0)
            {
                monthsOfTheYear |= MonthsOfTheYear.April;
            }

            if ((month & Month.May) != 0)
            {
                monthsOfTheYear |= MonthsOfTheYear.May;
            }

            if ((month & Month.June) != 0)
            {
                monthsOfTheYear |= MonthsOfTheYear.June;
            }

            if ((month & Month.July) != 0)
            {
                monthsOfTheYear |= MonthsOfTheYear.July;
            }

            if ((month & Month.August) != 0)
            {
                monthsOfTheYear |= MonthsOfTheYear.August;
            }

            if ((month & Month.September) != 0)
            {
                monthsOfTheYear |= MonthsOfTheYear.September;
            }

            if ((month & Month.October) != 0)
            {
                monthsOfTheYear |= MonthsOfTheYear.October;
            }

            if ((month & Month.November) != 0)
            {
                monthsOfTheYear |= MonthsOfTheYear.November;
            }

            if ((month & Month.December) != 0)
            {
                monthsOfTheYear |= MonthsOfTheYear.December;
            }

            return monthsOfTheYear;
        }

        /// <summary>
        /// Week flags copy the same way; Last maps to LastWeek and may combine with the numbered
        /// weeks.
        /// </summary>
        private static WhichWeek ConvertMonthWeek(MonthWeek monthWeek)
        {
            if (monthWeek == MonthWeek.All)
            {
                return WhichWeek.AllWeeks;
            }

            // Combined flags carry over; for example, First|Last gives FirstWeek|LastWeek, the
            // first and the last matching weekday of the month.
            WhichWeek weeks = 0;
            if ((monthWeek & MonthWeek.First) != 0)
            {
                weeks |= WhichWeek.FirstWeek;
            }

            if ((monthWeek & MonthWeek.Second) != 0)
            {
                weeks |= WhichWeek.SecondWeek;
            }

            if ((monthWeek & MonthWeek.Third) != 0)
            {
                weeks |= WhichWeek.ThirdWeek;
            }

            if ((monthWeek & MonthWeek.Fourth) != 0)
            {
                weeks |= WhichWeek.FourthWeek;
            }

            if ((monthWeek & MonthWeek.Last) != 0)
            {
                weeks |= WhichWeek.LastWeek;
            }

            return weeks;
        }

        /// <summary>
        /// Every public Add method ends here, and only AddTimeBasedTask passes startWhenAvailable
        /// instead of taking the default of true.
        /// </summary>
        private static void AddTask(string name, string folder, string author, string description, Trigger trigger, Action action, bool higherRights,
                                    bool startWhenAvailable = true)
        {
            // An existing task with this name makes adding a no-op, so settings of a registered
            // task are never changed here.
            if (IsTaskExisting(name, folder))
            {
                return;
            }

            using (var taskService = new TaskService())
            {
                // The new definition exists only in memory, and nothing appears in the scheduler
                // until RegisterTaskDefinition runs at the end.
                var taskDefinition = taskService.NewTask();

                // AutostartTaskSchedulerEntry passes the app name here, and an empty author leaves
                // the library default in place.
                if (!string.IsNullOrEmpty(author))
                {
                    taskDefinition.RegistrationInfo.Author = author;
                }

                if (!string.IsNullOrEmpty(description))
                {
                    taskDefinition.RegistrationInfo.Description = description;
                }

                // Each task gets exactly one action and one trigger, so one entry maps to one
                // program start rule.
                taskDefinition.Actions.Add(action);
                taskDefinition.Triggers.Add(trigger);

                // Without higher rights, the definition keeps its default run level.
                if (higherRights)
                {
                    taskDefinition.Principal.RunLevel = TaskRunLevel.Highest;
                }

                // Battery settings are cleared so a laptop on battery still starts and keeps
                // running the task.
                taskDefinition.Settings.StartWhenAvailable         = startWhenAvailable;
                taskDefinition.Settings.DisallowStartIfOnBatteries = false;
                taskDefinition.Settings.StopIfGoingOnBatteries     = false;

                TaskFolder taskFolder;

                // An empty or whitespace folder means the root, matching GetTask; because of this,
                // IsTaskExisting above looked in the same folder the task is written to.
                if (string.IsNullOrWhiteSpace(folder))
                {
                    taskFolder = taskService.RootFolder;
                }
                else
                {
                    taskFolder = taskService.GetFolder(folder);
                    // A missing folder is created under the root, so the first task of a company
                    // sets up its folder.
                    if (taskFolder == null)
                    {
                        // Create the folder (if needed)
                        taskFolder = taskService.RootFolder.CreateFolder(folder);
                    }
                }

                if (taskFolder != null)
                {
                    // The task is registered under the composed name, for example "Tool_42" from
                    // the entry class, so later lookups by that name find it.
                    taskFolder.RegisterTaskDefinition(name, taskDefinition);
                }
                else
                {
                    // Reached when CreateFolder returned null, so the task is not registered
                    // silently in a wrong place.
                    throw new ApplicationException("TaskScheduler Folder could not be created!");
                }
            }
        }

        /// <summary>
        /// Returns the single task whose name matches exactly, or null when there is no folder, no
        /// match or more than one match.
        /// </summary>
        private static Task GetTask(string name, string folder)
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                throw new ArgumentNullException(nameof(name));
            }

            // A fresh service is opened for each lookup, so every call sees the current scheduler
            // contents.
            using (var taskService = new TaskService())
            {
                TaskFolder taskFolder;
                if (string.IsNullOrWhiteSpace(folder))
                {
                    taskFolder = taskService.RootFolder;
                }
                else
                {
                    // A folder that is not there leaves taskFolder null, and the method then falls
                    // through to the null result.
                    taskFolder = taskService.GetFolder(folder);
                }

                if (taskFolder != null)
                {
                    // The name is escaped and anchored so only an exact name matches, not names
                    // that contain it or regex characters in it.
                    var regex = new Regex("^" + Regex.Escape(name) + "$");
                    // The filter runs only over the tasks of the resolved folder, so a task with
                    // the same name in another folder is not found.
                    var tasks = taskFolder.GetTasks(regex);
                    // More than one match or none both count as not found.
                    if (tasks != null && tasks.Count == 1)
                    {
                        return tasks.First();
                    }
                }
            }

            // This is also the result when the folder could not be resolved.
            return null;
        }
        #endregion
    }
}
