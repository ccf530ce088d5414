using System;
using System.Collections.Generic;
using WelraLor.Enum;
using WelraLor.Interface;

namespace WelraLor.Model.TimeTriggers
{
    /// <summary>
    /// Time trigger that runs in chosen months on chosen days of the month, or on its last day.
    /// </summary>
    public class MonthlyTimeTrigger : ITimeTrigger
    {
        /// <summary>
        /// This flag should be enabled for long time tasks, because the task will be stopped for crashes or power off
        /// True is default
        /// </summary>
        public bool IfMissedRunAsSoonAsPossible { get; set; } = true;

        public MonthlyTimeTrigger()
        {
        }

        public MonthlyTimeTrigger(DateTime start, Month month, List<int> daysOfMonth, bool runOnLastDayOfMonth = false, bool ifMissedRunAsSoonAsPossible = true)
        {
            Start                       = start;
            Month                       = month;
            DaysOfMonth                 = daysOfMonth;
            RunOnLastDayOfMonth         = runOnLastDayOfMonth;
            IfMissedRunAsSoonAsPossible = ifMissedRunAsSoonAsPossible;
        }

        /// <summary>
        /// Specifies the start date and time for the task.
        /// </summary>
        public DateTime Start { get; set; }

        public Month Month { get; set; }
        public List<int> DaysOfMonth { get; set; }
        public bool RunOnLastDayOfMonth { get; set; }
    }
}
