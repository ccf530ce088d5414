using System;
using WelraLor.Enum;
using WelraLor.Interface;

namespace WelraLor.Model.TimeTriggers
{
    /// <summary>
    /// Time trigger that runs in chosen months, on chosen weekdays of chosen weeks of the month.
    /// </summary>
    public class MonthlyDayOfWeekTimeTrigger : ITimeTrigger
    {
        /// <summary>
        /// This flag should be enabled for long time tasks, because the task will be stopped for crashes or power off
        /// True is default
        /// </summary>
        public bool IfMissedRunAsSoonAsPossible { get; set; } = true;

        public MonthlyDayOfWeekTimeTrigger()
        {
        }

        /// <summary>
        /// All three filters are flag sets; the scheduler conversion maps each All value to its
        /// combined counterpart.
        /// </summary>
        public MonthlyDayOfWeekTimeTrigger(DateTime start, Month month, MonthWeek monthWeek, WeekDay weekdays, bool ifMissedRunAsSoonAsPossible = true)
        {
            Start                       = start;
            Month                       = month;
            MonthWeek                   = monthWeek;
            WeekDays                    = weekdays;
            IfMissedRunAsSoonAsPossible = ifMissedRunAsSoonAsPossible;
        }

        /// <summary>
        /// Specifies the start date and time for the task.
        /// </summary>
        public DateTime Start { get; set; }

        public Month Month { get; set; }
        public MonthWeek MonthWeek { get; set; }
        public WeekDay WeekDays { get; set; }
    }
}
