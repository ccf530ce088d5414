namespace WelraLor.Enum
{
    /// <summary>When an autostart entry starts the program.</summary>
    public enum StartTrigger
    {
        UserLogin,
        Boot,
        TimeBased
    }
}
