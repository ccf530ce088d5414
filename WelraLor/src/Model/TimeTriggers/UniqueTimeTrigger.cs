using System;
using WelraLor.Interface;

namespace WelraLor.Model.TimeTriggers
{
    /// <summary>
    /// Time trigger that runs once, at its start.
    /// </summary>
    public class UniqueTimeTrigger : ITimeTrigger
    {
        /// <summary>
        /// This flag should be enabled for long time tasks, because the task will be stopped for crashes or power off
        /// True is default
        /// </summary>
        public bool IfMissedRunAsSoonAsPossible { get; set; } = true;

        public UniqueTimeTrigger()
        {
        }

        public UniqueTimeTrigger(DateTime start, bool ifMissedRunAsSoonAsPossible = true)
        {
            Start                       = start;
            IfMissedRunAsSoonAsPossible = ifMissedRunAsSoonAsPossible;
        }

        /// <summary>
        /// Specifies the start date and time for the task.
        /// </summary>
        public DateTime Start { get; set; }
    }
}
