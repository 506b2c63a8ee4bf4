/*
 * Holds process-wide state shared by Program and both application contexts: the bridge, the log
 * viewer, connection settings and debug message-saving options. HostAddress is read from the
 * TcpHost app setting when the class is first used. The other settings keep their defaults until
 * Program overwrites them, first from config and then from the command line. The shutdown methods
 * set the exit code and call Application.Exit, falling back to EnvExit(-1) if that throws.
 */
using System;
using System.Configuration;
using System.Windows.Forms;
using System.Security.Principal;

namespace acQuireDirectClient
{
    public static class Globals
    {
        public static readonly String BuildID = "300231";

        public static BridgeApp bridgeApp;

        public static FrmLogViewer frmLogViewer;

        public static string HostAddress { get { return _hostAddress; } set { _hostAddress = value; } }
        private static string _hostAddress = ReadSetting("TcpHost");

        public static int Port { get { return _port; } set { _port = value; } }
        /// <summary>
        /// -1 stays in place when neither the TcpPort setting nor a port argument parses as an
        /// integer.
        /// </summary>
        private static int _port = -1;

        // auto show the frmLogViewer on client startup
        public static bool ShowMonitorUI = false;

        // -- Debug : Save incoming messages
        // Should we save incoming messages to files ?
        public static bool SaveMessages = false;
        public static string SaveMessagesFolder = "";
        // Debug : string path - full path to messages that are returned 
        public static string Debug_ReturnMessagePath = "";



        /// <summary>
        /// Copied to the bridge as IdleTimeLimit; stays 0 unless config or the command line
        /// supplies a value that parses as an integer.
        /// </summary>
        public static int DisconnectedTimeLimit = 0;
        
        public static void ReleaseAppLock()
        {
            // nothing to do here
        }

        private static string ReadSetting(string key)
        {
            string result = "";
            try
            {
                // A missing key yields the text Not Found rather than null, so HostAddress is
                // never null; a configuration error leaves the empty string.
                result = ConfigurationManager.AppSettings[key] ?? "Not Found";
            }
            catch (ConfigurationErrorsException)
            {
                Console.WriteLine("Error reading app settings");
            }
            return result;
        }

        // called when the client has disconnected
        public static void AppShutdown()
        {
            try
            {
                Globals.ReleaseAppLock();
                Utilities.Logging.LogInfo(null, "AppShutdown");
                Environment.ExitCode = 0;   // normal successful exit
                Application.Exit();
            }
            catch (Exception exx)
            {
                Utilities.Logging.LogError(null, $"AppShutdown Exception : \r\n {exx}");
                Globals.EnvExit(-1);
            }
        }
        public static void AppShutdown(Exception exSource )
        {
            try
            {
                Globals.ReleaseAppLock();
                Utilities.Logging.LogInfo(null, $"AppShutdown with error : \r\n{exSource}");
                Environment.ExitCode = -1;  // unsuccessful exit
                Application.Exit();
            }
            catch (Exception exx)
            {
                Utilities.Logging.LogError(null, $"AppShutdown Exception : \r\n {exx}");
                Globals.EnvExit(-1);
            }
        }

        public static void EnvExit(int exitcode)
        {
            try
            {
                Utilities.Logging.LogInfo(null, $"Environment Exit ({exitcode})");
                // Unlike Application.Exit, which only ends message loops, Environment.Exit
                // terminates the process with the given code.
                Environment.Exit(exitcode);
            }
            catch (Exception exx)
            {
                Utilities.Logging.LogError(null, $"EnvExit Exception : \r\n {exx}");
            }
        }

    }
}
