using System;

namespace WelraLor.Interface
{
    /// <summary>A schedule for a time based autostart entry.</summary>
    public interface ITimeTrigger
    {
        /// <summary>Specifies the start date and time for the task.</summary>
        DateTime Start { get; set; }

        /// <summary>Whether a run missed while the machine was off starts as soon as possible.</summary>
        bool IfMissedRunAsSoonAsPossible { get; set; }
    }
}
