namespace Eu.Teltaza.MilleCommons.Beans
{
    /// <summary>
    /// Log levels without notification
    /// </summary>
    public enum LogLevel
    {
        /// <summary> //0 </summary>
        DEBUG,

        /// <summary> //1 </summary>
        INFO,

        /// <summary> //2 </summary>
        WARN,

        /// <summary> //3 </summary>
        ERROR,

        /// <summary> //4 </summary>
        FATAL,

        /// <summary> //5 </summary>
        OFF,

        /// <summary> //0 </summary>
        Debug = DEBUG,

        /// <summary> //1 </summary>
        Info = INFO,

        /// <summary> //2 </summary>
        Warn = WARN,

        /// <summary> //3 </summary>
        Error = ERROR,

        /// <summary> //4 </summary>
        Fatal = FATAL,

        /// <summary> //1 </summary>
        Information = INFO
    }
}
