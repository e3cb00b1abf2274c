/*
 * Gets its loggers from this assembly's log4net repository, and on InitHomePath replaces any
 * appenders on that repository's root with one size-rolling file appender. Loggers created before
 * the call write to the new file too, since they pass events up to the root.
 */
using System.IO;
using log4net;
using log4net.Appender;
using log4net.Layout;
using log4net.Repository.Hierarchy;

namespace SOLDERALog
{
    /// <summary>
    /// The three loggers of the product (general, web console, setup), handed on to log4net.
    /// InitHomePath sends them to a rolling file under the home path's Logs folder.
    /// </summary>
    public static class SOLDERALogger
    {
        public static readonly ILog DEFAULT = LogManager.GetLogger(typeof(SOLDERALogger).Assembly, "DEFAULT");
        public static readonly ILog WEB = LogManager.GetLogger(typeof(SOLDERALogger).Assembly, "WEB");
        public static readonly ILog SETUP = LogManager.GetLogger(typeof(SOLDERALogger).Assembly, "SETUP");

        public static void InitHomePath(string homePath)
        {
            Hierarchy hierarchy = (Hierarchy)LogManager.GetRepository(typeof(SOLDERALogger).Assembly);
            PatternLayout layout = new PatternLayout("%date [%thread] %-5level %logger - %message%newline%exception");
            layout.ActivateOptions();
            // The file rolls at 10MB and keeps five older copies, so there are at most six files.
            RollingFileAppender appender = new RollingFileAppender
            {
                File = Path.Combine(homePath.Replace('\\', Path.DirectorySeparatorChar), "Logs", "SOLDERA.log"),
                AppendToFile = true,
                RollingStyle = RollingFileAppender.RollingMode.Size,
                MaxSizeRollBackups = 5,
                MaximumFileSize = "10MB",
                Layout = layout
            };
            // Options take effect only once activated, after they are set and before the appender
            // is attached.
            appender.ActivateOptions();
            // Removing the existing appenders first keeps a second call from writing each line
            // twice.
            hierarchy.Root.RemoveAllAppenders();
            hierarchy.Root.AddAppender(appender);
            // Debug at the root lets every level from Debug upward through.
            hierarchy.Root.Level = log4net.Core.Level.Debug;
            hierarchy.Configured = true;
        }
    }
}
