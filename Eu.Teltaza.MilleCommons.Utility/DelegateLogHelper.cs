/*
 * Forwards log messages and file dumps to two delegates given at construction, so the code that
 * logs does not depend on how messages are stored. The five level methods all go through Log,
 * which fills in the caller's method name when no logger name is given. The file methods pass text
 * and a target file name to the second delegate. Either delegate may be null, and then the
 * matching calls do nothing.
 */
using System;

namespace Eu.Teltaza.MilleCommons.Utility
{
    using System.Diagnostics;
    using System.Xml;
    using Eu.Teltaza.MilleCommons.Beans;


    public class DelegateLogHelper
    {
        public LogExFunction DelegateLogFunction { get; set; }

        public LogFileFunction DelegateLogFileFunction { get; set; }


        public DelegateLogHelper(LogExFunction delegateLogFunction, LogFileFunction delegateLogFileFunction)
        {
            DelegateLogFunction = delegateLogFunction;
            DelegateLogFileFunction = delegateLogFileFunction;
        }

        private void Log(string logString, LogLevel logLevel, string loggerName = "", Exception ex = null)
        {
            // StackFrame(2) skips Log and the public level method, so a LogInfo call made from a
            // method named Send is logged under "Send".
            DelegateLogFunction?.Invoke(logString, logLevel, !string.IsNullOrEmpty(loggerName) ? loggerName : new StackFrame(2).GetMethod().Name, ex);
        }


        public void LogDebug(string logString, Exception ex = null, string loggerName = "")
        {
            Log(logString, LogLevel.Debug, loggerName, ex);
        }


        public void LogInfo(string logString, Exception ex = null, string loggerName = "")
        {
            Log(logString, LogLevel.Info, loggerName, ex);
        }


        public void LogWarn(string logString, Exception ex = null, string loggerName = "")
        {
            Log(logString, LogLevel.Warn, loggerName, ex);
        }


        public void LogError(string logString, Exception ex = null, string loggerName = "")
        {
            Log(logString, LogLevel.Error, loggerName, ex);
        }


        public void LogFatal(string logString, Exception ex = null, string loggerName = "")
        {
            Log(logString, LogLevel.Fatal, loggerName, ex);
        }


        public void LogRequest(string logString, string service, string fileExt = ".xml")
        {
            // The file name is built by LogCommon from the service name and extension, and false
            // goes in as the overwrite flag.
            DelegateLogFileFunction?.Invoke(logString, LogCommon.GetRequestFilename(service, fileExt), false);
        }


        public void LogResponse(string logString, string service, string fileExt = ".xml")
        {
            DelegateLogFileFunction?.Invoke(logString, LogCommon.GetResponseFilename(service, fileExt), false);
        }


        /// <summary>
        /// relFileName and bOverwriteMode are passed through unchanged; how they are used is up to
        /// the delegate.
        /// </summary>
        public void LogFile(string logString, string relFileName, bool bOverwriteMode)
        {
            DelegateLogFileFunction?.Invoke(logString, relFileName, bOverwriteMode);
        }


        public void LogFile(XmlDocument logXmlDocument, string relFileName, bool bOverwriteMode)
        {
            // The null-conditional call evaluates OuterXml only when a delegate is set, so a null
            // document with no delegate does not throw.
            DelegateLogFileFunction?.Invoke(logXmlDocument.OuterXml, relFileName, bOverwriteMode);
        }

    }


}
