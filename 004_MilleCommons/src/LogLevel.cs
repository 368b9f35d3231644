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
        OFF
        ,

        /// <summary> //6..11 Same levels in the other naming </summary>
        Debug, Info, Warn, Error, Fatal, Information
    }
}
