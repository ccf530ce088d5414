using System;
using WelraLor.Enum;
using WelraLor.Interface;

namespace WelraLor.Model.TimeTriggers
{
    /// <summary>
    /// Time trigger that runs on chosen weekdays of every given number of weeks.
    /// </summary>
    public class WeeklyTimeTrigger : ITimeTrigger
    {
        /// <summary>
        /// This flag should be enabled for long time tasks, because the task will be stopped for crashes or power off
        /// True is default
        /// </summary>
        public bool IfMissedRunAsSoonAsPossible { get; set; } = true;

        public WeeklyTimeTrigger()
        {
        }

        public WeeklyTimeTrigger(DateTime start, WeekDay weekdays, short weeksInterval = 1, bool ifMissedRunAsSoonAsPossible = true)
        {
            Start                       = start;
            WeekDays                    = weekdays;
            WeeksInterval               = weeksInterval;
            IfMissedRunAsSoonAsPossible = ifMissedRunAsSoonAsPossible;
        }

        /// <summary>
        /// Specifies the start date and time for the task.
        /// </summary>
        public DateTime Start { get; set; }

        public short WeeksInterval { get; set; } = 1;
        public WeekDay WeekDays { get; set; }
    }
}
