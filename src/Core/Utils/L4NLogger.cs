/*
 * Routes the program's log calls to log4net through one rolling file appender. The constructor
 * creates the logs folder and builds the line layout and the appender, activating each only after
 * its options are set. It then attaches the appender to the repository of this class's logger and
 * starts at Info. Every logging method and enabled flag passes straight through to that logger.
 */
using System;
using System.IO;
using log4net;
using log4net.Appender;
using log4net.Config;
using log4net.Core;
using log4net.Layout;
using log4net.Repository.Hierarchy;

namespace Fenrinix.Core.Utils
{
  /// <summary>
  /// Log handler writing through log4net to Log.txt in the Logs folder of the data folder. The
  /// file rolls over at 1 MB into Log.txt.1 ... Log.txt.5. Level 0 logs Info and above, 1 also
  /// logs Debug.
  /// </summary>
  public class L4NLogger : ILogger
  {
    private readonly ILog log;
    private readonly string logsFolder;

    public L4NLogger()
    {
      this.logsFolder = Path.Combine(Preferences.Folder, "Logs");
      // Does nothing if the folder already exists; the appender needs it in place before
      // ActivateOptions opens the file.
      Directory.CreateDirectory(this.logsFolder);

      // Each line holds the date, the thread, the level left-aligned in five characters, then the
      // message.
      PatternLayout layout = new PatternLayout("%date [%thread] %-5level %message%newline");
      layout.ActivateOptions();

      RollingFileAppender appender = new RollingFileAppender();
      appender.File = Path.Combine(this.logsFolder, "Log.txt");
      appender.AppendToFile = true;
      appender.RollingStyle = RollingFileAppender.RollingMode.Size;
      appender.MaximumFileSize = "1MB";
      appender.MaxSizeRollBackups = 5;
      // The active file keeps the name Log.txt; rolled copies get the numbered suffixes.
      appender.StaticLogFileName = true;
      appender.Layout = layout;
      appender.ActivateOptions();

      this.log = LogManager.GetLogger(typeof(L4NLogger));
      // Attaches the appender to the repository this logger belongs to.
      BasicConfigurator.Configure(this.log.Logger.Repository, appender);
      this.LogLevel = 0;
    }

    public bool IsDebugEnabled { get { return this.log.IsDebugEnabled; } }
    public bool IsInfoEnabled { get { return this.log.IsInfoEnabled; } }
    public bool IsWarningEnabled { get { return this.log.IsWarnEnabled; } }
    public bool IsErrorEnabled { get { return this.log.IsErrorEnabled; } }
    public bool IsFatalEnabled { get { return this.log.IsFatalEnabled; } }
    public string LogsFolder { get { return this.logsFolder; } }

    public int LogLevel
    {
      // Reads 1 whenever Debug is enabled, whatever level was set. The setter maps any positive
      // value to Debug, and zero or less to Info.
      get { return this.log.IsDebugEnabled ? 1 : 0; }
      set { ((Logger)this.log.Logger).Level = value > 0 ? Level.Debug : Level.Info; }
    }

    public void Debug(object message) { this.log.Debug(message); }
    public void Info(object message) { this.log.Info(message); }
    public void Warning(object message) { this.log.Warn(message); }
    public void Error(object message) { this.log.Error(message); }
    public void Fatal(object message) { this.log.Fatal(message); }
  }
}
