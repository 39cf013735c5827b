using System;

namespace Fenrinix.Core.Utils
{
  /// <summary>
  /// Logging layout for writing messages to a log.
  /// </summary>
  public class Log
  {
    /// <summary>
    /// Exemplar of a log.
    /// </summary>
    public static ILogger Handler = null;

    /// <summary>
    /// Identifies whether a debug level is displayed.
    /// </summary>
    public static bool IsDebugEnabled()
    {
      // Every member tolerates a missing Handler: level checks report false, LogsFolder is null,
      // the level is 0 and writes are dropped. Handler is a plain static field, and these reads
      // are not synchronized with assignments to it.
      if (Handler == null) return false;
      return Handler.IsDebugEnabled;
    }

    /// <summary>
    /// Identifies whether an info level is displayed.
    /// </summary>
    public static bool IsInfoEnabled()
    {
      if (Handler == null) return false;
      return Handler.IsInfoEnabled;
    }

    /// <summary>
    /// Identifies whether a warning level is displayed.
    /// </summary>
    public static bool IsWarningEnabled()
    {
      if (Handler == null) return false;
      return Handler.IsWarningEnabled;
    }

    /// <summary>
    /// Identifies whether an error level is displayed.
    /// </summary>
    public static bool IsErrorEnabled()
    {
      if (Handler == null) return false;
      return Handler.IsErrorEnabled;
    }

    /// <summary>
    /// Identifies whether a critical level is displayed.
    /// </summary>
    public static bool IsFatalEnabled()
    {
      if (Handler == null) return false;
      return Handler.IsFatalEnabled;
    }

    /// <summary>
    /// Returns the directory where log files are located.
    /// </summary>
    public static string LogsFolder()
    {
      if (Handler == null) return null;
      return Handler.LogsFolder;
    }

    /// <summary>
    /// Returns 0 without a handler; what each number means is up to the handler.
    /// </summary>
    public static int GetLogLevel()
    {
      if (Handler == null) return 0;
      return Handler.LogLevel;
    }

    public static void SetLogLevel(int logLevel)
    {
      // Without a handler the level is discarded, not kept for a handler set later.
      if (Handler != null) Handler.LogLevel = logLevel;
    }

    /// <summary>
    /// Writes critical errors to the log.
    /// </summary>
    /// <param name="e">Error.</param>
    public static void Fatal(Exception e)
    {
      if (Handler != null) Handler.Fatal(e);
    }

    /// <summary>
    /// Writes the fatal error message to the log.
    /// </summary>
    /// <param name="format">String formatter.</param>
    /// <param name="args">Array of objects.</param>
    public static void Fatal(string format, params object[] args)
    {
      // The message is formatted whenever a handler is set, even if its level is disabled, so
      // costly arguments need the matching Is*Enabled check first. Braces that do not match args
      // make string.Format throw FormatException here.
      if (Handler != null) Handler.Fatal(string.Format(format, args));
    }

    /// <summary>
    /// Writes error messages to the log.
    /// </summary>
    /// <param name="e">Error.</param>
    public static void Error(Exception e)
    {
      if (Handler != null) Handler.Error(e);
    }

    /// <summary>
    /// Writes the error message to the log.
    /// </summary>
    /// <param name="format">String formatter.</param>
    /// <param name="args">Array of objects.</param>
    public static void Error(string format, params object[] args)
    {
      // As with Fatal, a literal brace in the message must be doubled.
      if (Handler != null) Handler.Error(string.Format(format, args));
    }

    /// <summary>
    /// Writes warning messages to the log.
    /// </summary>
    /// <param name="e">Error.</param>
    public static void Warning(Exception e)
    {
      if (Handler != null) Handler.Warning(e);
    }

    /// <summary>
    /// Writes the warning message to the log.
    /// </summary>
    /// <param name="format">String formatter.</param>
    /// <param name="args">Array of objects.</param>
    public static void Warning(string format, params object[] args)
    {
      if (Handler != null) Handler.Warning(string.Format(format, args));
    }

    /// <summary>
    /// Writes the info message to the log.
    /// </summary>
    /// <param name="e">Error.</param>
    public static void Info(Exception e)
    {
      if (Handler != null) Handler.Info(e);
    }

    /// <summary>
    /// Writes the info message to the log.
    /// </summary>
    /// <param name="format">String formatter.</param>
    /// <param name="args">Array of objects.</param>
    public static void Info(string format, params object[] args)
    {
      if (Handler != null) Handler.Info(string.Format(format, args));
    }

    /// <summary>
    /// Writes the debug message to the log.
    /// </summary>
    /// <param name="e">Error.</param>
    public static void Debug(Exception e)
    {
      if (Handler != null) Handler.Debug(e);
    }

    /// <summary>
    /// Writes the debug message to the log.
    /// </summary>
    /// <param name="format">String formatter.</param>
    /// <param name="args">Array of objects.</param>
    public static void Debug(string format, params object[] args)
    {
      if (Handler != null) Handler.Debug(string.Format(format, args));
    }

  }//Log

}
