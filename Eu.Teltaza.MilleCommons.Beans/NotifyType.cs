namespace Eu.Teltaza.MilleCommons.Beans
{
    /// <summary>
    /// Log levels for notifications
    /// </summary>
    public enum NotifyType
    {
        /// <summary> //0 Informational message for alerting correct actions or positions </summary>
        Info,

        /// <summary> //1 Error message for warning generic, syntax or unrecognized command errors </summary>
        Error,

        /// <summary> //2 Warning message </summary>
        Warning,

        /// <summary> //3 Informational message written only in the row </summary>
        Information
    }
}
