/*
 * Builds and recognises relative file names for per-service request and response dumps in request/
 * or response/ folders, and declares the logging delegate signatures and level enum. Names built
 * by GetRequestFilename and GetResponseFilename match IsRequestOrResponseFilename, which
 * GetProjectFilename uses to decide whether to add a project prefix.
 */
using System.Text.RegularExpressions;
using System;
using System.Linq;
using System.IO;
namespace Eu.Teltaza.MilleCommons.Contract
{
    public static class LogCommon
    {
        public static bool IsRequestOrResponseFilename(string relFileName)
        {
            // The patterns are unanchored, and the final dot matches any character, so
            // "logs/request/x_request.xml" also matches.
            var regexRequest = new Regex(@".*request(\\|/)" + ".*_request.");
            var regexResponse = new Regex(@".*response(\\|/)" + ".*_response.");
            return regexRequest.IsMatch(relFileName) || regexResponse.IsMatch(relFileName);
        }
        public static string GetRequestFilename(string service, string fileExt)
        {
            // Each invalid file-name character is replaced by an underscore: service "a/b" with
            // ".json" gives "request/a_b_request.json".
            return "request/" + String.Join("_", service.Split(Path.GetInvalidFileNameChars())) + "_request" + fileExt;
        }
        public static string GetResponseFilename(string service, string fileExt)
        {
            return "response/" + String.Join("_", service.Split(Path.GetInvalidFileNameChars())) + "_response" + fileExt;
        }
        public static string GetProjectFilename(string projectId, string relFileName)
        {
            // Only request or response names get the prefix: "p1" with "request/x_request.xml"
            // gives "p1_request/x_request.xml".
            relFileName = IsRequestOrResponseFilename(relFileName) ? projectId + "_" + relFileName : relFileName;
            return relFileName;
        }
        public static string GetServiceFromFilename(string relFileName)
        {
            // When the pattern does not match, Groups[1].Value is an empty string.
            var m = Regex.Match(relFileName, @".*[(request|response)][(\\|/)](.*)_[(request|response)].");
            return m.Groups[1].Value;
        }
    }
    public delegate void LogFunction(string logString, LogLevel logLevel, string loggerName);
    public delegate void LogExFunction(string logString, LogLevel logLevel, string loggerName, Exception ex);
    public delegate void LogFileFunction(string logString, string relFileName, bool bOverwriteMode);
    /// <summary>
    /// standard logging level
    /// </summary>
    public enum LogLevel
    {
        /// <summary>
        /// debugging message
        /// </summary>
        DEBUG,
        /// <summary>
        /// informative message
        /// </summary>
        INFO,
        /// <summary>
        /// warning message
        /// </summary>
        WARN,
        /// <summary>
        /// error message
        /// </summary>
        ERROR,
        /// <summary>
        /// fatal message
        /// </summary>
        FATAL,
        /// <summary>
        /// no log output
        /// </summary>
        OFF //this value should be last
    }
}
