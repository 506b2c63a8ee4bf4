using System.Runtime.CompilerServices;
using log4net;
using log4net.Appender;
using log4net.Config;
using log4net.Layout;

namespace Utilities
{
    /// <summary>
    /// Logging for every part of the project, handed on to log4net. Each line names the source
    /// object's type and the calling member; LineWritten lets a viewer show the lines as they come.
    /// </summary>
    public static class Logging
    {
        public static event Action<string> LineWritten = delegate { };

        static ILog log = LogManager.GetLogger(typeof(Logging));

        /// <summary>
        /// Writes the log to a file named after the application in the temp folder.
        /// </summary>
        public static void Setup(string appName)
        {
            var layout = new PatternLayout("%date [%thread] %-5level %message%newline");
            layout.ActivateOptions();
            var file = new FileAppender
            {
                File = Path.Combine(Path.GetTempPath(), appName + ".log"),
                AppendToFile = true,
                Layout = layout
            };
            file.ActivateOptions();
            BasicConfigurator.Configure(file);
        }

        public static void LogInfo(this object source, string message = "", bool toConsole = false, [CallerMemberName] string caller = "")
        {
            Write(log.Info, "INFO", source, caller, message, toConsole);
        }

        public static void LogDebug(this object source, string message = "", bool toConsole = false, [CallerMemberName] string caller = "")
        {
            Write(log.Debug, "DEBUG", source, caller, message, toConsole);
        }

        public static void LogError(this object source, string message, [CallerMemberName] string caller = "")
        {
            Write(log.Error, "ERROR", source, caller, message, false);
        }

        public static void LogError(this object source, Exception ex, [CallerMemberName] string caller = "")
        {
            Write(log.Error, "ERROR", source, caller, ex.ToString(), false);
        }

        static void Write(Action<object> logTo, string level, object source, string caller, string message, bool toConsole)
        {
            string line = $"{source?.GetType().Name}.{caller}: {message}";
            logTo(line);
            if (toConsole)
                Console.WriteLine(line);
            LineWritten($"{DateTime.Now:HH:mm:ss} {level} {line}");
        }
    }
}
