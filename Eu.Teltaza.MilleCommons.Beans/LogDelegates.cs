using System;

namespace Eu.Teltaza.MilleCommons.Beans
{
	/// <summary>
	/// Delegate used to log messages with a level filter configured by log4net.
	/// </summary>
	/// <param name="logString">Message to print in log.</param>
	/// <param name="logLevel">LogLevel of this message.</param>
	/// <param name="loggerName">Logger where to log this message.</param>
	public delegate void LogFunction(string logString, LogLevel logLevel, string loggerName);

	/// <summary>
	/// Delegate used to log messages with a level filter configured by log4net and log an Exception.
	/// </summary>
	/// <param name="logString">Message to print in log.</param>
	/// <param name="logLevel">LogLevel of this message.</param>
	/// <param name="loggerName">Logger where to log this message.</param>
	/// <param name="ex">Exception to log.</param>
	public delegate void LogExFunction(string logString, LogLevel logLevel, string loggerName, Exception ex = null);

	/// <summary>
	/// Delegate used to create referral files.
	/// </summary>
	/// <param name="logString">Message to print in log.</param>
	/// <param name="relFileName">Path where to save file.</param>
	/// <param name="bOverwriteMode">If true overwrite file.</param>
	public delegate void LogFileFunction(string logString, string relFileName, bool bOverwriteMode);
}
