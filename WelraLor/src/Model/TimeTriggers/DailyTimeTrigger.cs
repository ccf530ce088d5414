using System;
using WelraLor.Interface;

namespace WelraLor.Model.TimeTriggers
{
    /// <summary>
    /// Time trigger that runs every given number of days.
    /// </summary>
    public class DailyTimeTrigger : ITimeTrigger
    {
        /// <summary>
        /// This flag should be enabled for long time tasks, because the task will be stopped for crashes or power off
        /// True is default
        /// </summary>
        public bool IfMissedRunAsSoonAsPossible { get; set; } = true;

        public DailyTimeTrigger()
        {
        }

        public DailyTimeTrigger(DateTime start, short daysInterval = 1, bool ifMissedRunAsSoonAsPossible = true)
        {
            Start                       = start;
            DaysInterval                = daysInterval;
            IfMissedRunAsSoonAsPossible = ifMissedRunAsSoonAsPossible;
        }

        /// <summary>
        /// Specifies the start date and time for the task.
        /// </summary>
        public DateTime Start { get; set; }

        public short DaysInterval { get; set; } = 1;
    }
}
