/*
 * Builds and parses log filenames of the form "_service_request_ext" or "_service_response_ext",
 * with invalid filename characters removed from the service. GetProjectFilename prefixes such
 * names with "projectId(", and GetServiceFromFilename reads the service back, skipping that prefix
 * when the id is digits.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using Eu.Teltaza.MilleCommons.Beans;
using System.Xml.XPath;
using System.Xml.Schema;

namespace Eu.Teltaza.MilleCommons.Beans
{
    public static class LogCommon
    {
        public static bool IsRequestOrResponseFilename(string relFileName)
        {
            Regex requestRegEx = new Regex(@"^_(\w+)_request_.+$");
            Regex responseRegEx = new Regex(@"^_(\w+)_response_.+$");
            // A name needs at least one character after the last underscore, so "_svc_request_",
            // built with an empty fileExt, is not recognized.
            return requestRegEx.IsMatch(relFileName) || responseRegEx.IsMatch(relFileName);
        }

        public static string GetRequestFilename(string service, string fileExt)
        {
            // Splitting on invalid characters and joining drops them, so "a/b" with ".xml" gives
            // "_ab_request_.xml".
            var _service = String.Join("", service.Split(Path.GetInvalidFileNameChars()));
            return $"_{_service}_request_{fileExt}";
        }

        public static string GetResponseFilename(string service, string fileExt)
        {
            string _service = String.Join("", service.Split(Path.GetInvalidFileNameChars()));
            return $"_{_service}_response_{fileExt}";
        }

        public static string GetProjectFilename(string projectId, string relFileName)
        {
            relFileName = LogCommon.IsRequestOrResponseFilename(relFileName) ? $"{projectId}({relFileName}" : relFileName;
            return relFileName;
        }

        public static string GetServiceFromFilename(string relFileName)
        {
            // A name that does not match yields an empty string.
            var match = Regex.Match(relFileName, @"^(?:\d+\()?_(\w+)_(?:request|response)_");
            return match.Groups[1].Value;
        }
    }
}
