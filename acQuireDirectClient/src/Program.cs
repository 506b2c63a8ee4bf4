using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;

namespace acQuireDirectClient
{
    /// <summary>
    /// Entry point: refuses a second running copy, verifies the acQuireDirect library, layers
    /// command-line switches over config settings, then runs the bridge with or without the tray
    /// UI.
    /// </summary>
    static class Program
    {
        /// <summary>
        ///  The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main(string[] Args)
        {
            // Logging is set up first so that the single-instance refusal and the install check
            // below are both recorded.
            Utilities.Logging.Setup("ioGAS.acQuireDirectClient");

            // Handlers are attached before any other work so that a failure during startup still
            // logs and sets exit code -1 through AppShutdown.
            Application.ThreadException += Application_ThreadException;
            AppDomain.CurrentDomain.UnhandledException += AppDomain_GlobalExceptionHandler;

            // The mutex is named after the product, so every copy of the program on the machine
            // competes for the same lock.
            Mutex mutApp = new Mutex(false, Application.ProductName);

            // A zero timeout tests the lock without waiting; a second copy exits at once instead
            // of blocking until the first one closes.
            if (!mutApp.WaitOne(0, false))
            {
                Utilities.Logging.LogInfo(null, $"Another app instance was invoked but refused.");
                Application.ExitThread();
                return;
            }

            Utilities.Logging.LogInfo(null, $"acQuireDirectClient (Build:{Globals.BuildID}) Starting with args : " + String.Join(" ", Args ));

            // Is acQuireDirect installed on this machine ?
            // For windows OS, the acQuire installer sets the path and adds itself to the global assembly cache
            // so we can only check that acQuireDirect runtime component is available using reflection
            CheckAcquireDirectInstalled();


            // These Windows Forms calls must run before any window is created, and FrmLogViewer is
            // created inside GetStartupConfigDefaults below.
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            GetStartupConfigDefaults();

            // command line switches overrule config settings
            ProcessCommandLineArgs( Args );

            // ShowMonitorUI is read only after ProcessCommandLineArgs, so a command-line value
            // takes precedence over the config value when choosing the context.
            if (Globals.ShowMonitorUI)
                Application.Run( new CustomTrayApplicationContext() );
            else
                Application.Run(new CustomApplicationContext());

            Globals.ReleaseAppLock();
            // This keeps the mutex reachable until Run returns, so the collector cannot release
            // the single-instance lock while the app is still running.
            GC.KeepAlive(mutApp);
        }

        /// <summary>
        /// Any failure is logged and rethrown, and reaches the AppDomain handler, so the client
        /// never starts without the library.
        /// </summary>
        static void CheckAcquireDirectInstalled()
        {
            // if Windows, log the environment path
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                // log the path info for support purposes
                Utilities.Logging.LogInfo(null, "PATH: " + Environment.GetEnvironmentVariable("PATH") + " ");
            }

            // test direct access to acQuireDirect here
            try
            {
                // Creating a server-mode connection forces the library to load; this is the actual
                // install check, and the connection itself is not used afterwards.
                var conn = Acquire.Direct.AcquireDirectFactory.CreateAcquireDirect()
                                    .CreateConnection(Acquire.Direct.Settings.OperationMode.Server, "");

                // log the assembly version to the log file
                System.Reflection.AssemblyName acquireAssemblyName = typeof(Acquire.Direct.IAcquireDirect).Assembly.GetName();
                Utilities.Logging.LogInfo(null, String.Format("acQuireDirect Installation verification : Found ver {0} ", acquireAssemblyName.Version));

            }
            catch (System.Exception exx)
            {
                Utilities.Logging.LogInfo(null, "acQuireDirect Installation verification : FAILED! " + exx.StackTrace);
                // Rethrowing keeps the original stack trace for the global handler.
                throw;
            }
        }
        /// <summary>
        /// Reads optional app settings into Globals; missing, empty or unparsable values leave the
        /// defaults in place.
        /// </summary>
        static void GetStartupConfigDefaults()
        {
            // Check for an explicit port setting within app configuration (or instance config)
            if (ConfigurationManager.AppSettings["TcpPort"] != null && !String.IsNullOrEmpty(ConfigurationManager.AppSettings["TcpPort"].ToString()))
            {
                // If parsing fails, the -1 here is discarded and Globals.Port keeps its earlier
                // value.
                Int32 result = -1;

                if (Int32.TryParse(ConfigurationManager.AppSettings["TcpPort"].ToString(), out result))
                    Globals.Port = result;
            }

            // Create the viewer form if required before anything happens that could log messages to the log viewer -
            // however, wait until the viewer is activated before setting visibility...
            Globals.frmLogViewer = new FrmLogViewer();
            // Only the literal text true or false, in any letter case, is accepted; values such as
            // 1 or yes are ignored.
            if ( ConfigurationManager.AppSettings["ShowMonitorUI"] != null && !String.IsNullOrEmpty(ConfigurationManager.AppSettings["ShowMonitorUI"].ToString()))
            {
                bool result = false;
                if (bool.TryParse(ConfigurationManager.AppSettings["ShowMonitorUI"].ToString(), out result))
                    Globals.ShowMonitorUI = result;
            }
            // closing the app when the GLM is disconnected for a time limit
            if (ConfigurationManager.AppSettings["DisconnectedTimeLimit"] != null && !String.IsNullOrEmpty(ConfigurationManager.AppSettings["DisconnectedTimeLimit"].ToString()))
            {
                int result = 0;
                if (Int32.TryParse(ConfigurationManager.AppSettings["DisconnectedTimeLimit"].ToString(), out result))
                    Globals.DisconnectedTimeLimit = result;
            }

            // ------------------ save message config settings
            // Debug : Save incoming messages to local file ?
            if (ConfigurationManager.AppSettings["SaveMessages"] != null && !String.IsNullOrEmpty(ConfigurationManager.AppSettings["SaveMessages"].ToString()))
            {
                bool result = false;
                if (bool.TryParse(ConfigurationManager.AppSettings["SaveMessages"].ToString(), out result))
                    Globals.SaveMessages = result;
            }
            // Destination path for saving the messages to local file
            if (ConfigurationManager.AppSettings["SaveMessagesFolder"] != null && !String.IsNullOrEmpty(ConfigurationManager.AppSettings["SaveMessagesFolder"].ToString()))
            {
                Globals.SaveMessagesFolder = ConfigurationManager.AppSettings["SaveMessagesFolder"].ToString();
            }
            // This check also runs when no folder was configured: the empty default never exists,
            // so the folder under ApplicationData is used and created when needed.
            if (!Directory.Exists(Globals.SaveMessagesFolder))
            {
                Globals.SaveMessagesFolder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\ioGAS\\log\\acQuireDirectClient";
                // make sure the folder exists
                if (!Directory.Exists(Globals.SaveMessagesFolder))
                    Directory.CreateDirectory(Globals.SaveMessagesFolder);
            }
            // Debug : used to alter the return messages - for test purposes
            if (ConfigurationManager.AppSettings["Debug_ReturnMessagePath"] != null && !String.IsNullOrEmpty(ConfigurationManager.AppSettings["Debug_ReturnMessagePath"].ToString()))
            {
                Globals.Debug_ReturnMessagePath = ConfigurationManager.AppSettings["Debug_ReturnMessagePath"].ToString();
            }
            // ------------------ save message settings
        }
        /// <summary>
        /// Only port, ShowMonitorUI and DisconnectedTimeLimit can be set from the command line;
        /// each one overrides its config value only if it parses.
        /// </summary>
        static void ProcessCommandLineArgs(string[] Args)
        {
            CommandLineArguments cmdLine = new CommandLineArguments(Args);

            if (cmdLine["port"] != null)
            {
                int result = -1;
                if (Int32.TryParse(cmdLine["port"].ToString(), out result))
                    Globals.Port = result;
            }
            // command line setting overrides any config setting
            if (cmdLine["ShowMonitorUI"] != null)
            {
                bool result = false;
                if (Boolean.TryParse(cmdLine["ShowMonitorUI"].ToString(), out result))
                    Globals.ShowMonitorUI = result;
            }
            if (cmdLine["DisconnectedTimeLimit"] != null)
            {
                int result = -1;
                if (Int32.TryParse(cmdLine["DisconnectedTimeLimit"].ToString(), out result))
                    Globals.DisconnectedTimeLimit = result;
            }
        }
        private static void Application_ThreadException(object sender, System.Threading.ThreadExceptionEventArgs e)
        {
            Utilities.Logging.LogError(null, $"Global ThreadException : \r\n {e.Exception}");
            // An unhandled UI-thread exception triggers an error shutdown with exit code -1 rather
            // than letting the app continue.
            Globals.AppShutdown(e.Exception);
        }
        private static void AppDomain_GlobalExceptionHandler(object sender, UnhandledExceptionEventArgs e)
        {
            // ExceptionObject is cast to Exception; an object thrown that is not an Exception
            // would cause the cast itself to throw here.
            Utilities.Logging.LogError(null, $"Global AppDomain Exception : \r\n {(Exception)e.ExceptionObject}");
            Globals.AppShutdown((Exception)e.ExceptionObject);
        }

    }
}
