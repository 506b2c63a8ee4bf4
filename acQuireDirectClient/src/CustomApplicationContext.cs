/*
 * Sets up the windowless application context. It optionally shows the shared log viewer, then
 * builds the bridge from the global host and port, copies the disconnect limit onto it and starts
 * its client. If startup throws, the exception is logged and passed to Globals.AppShutdown, which
 * sets exit code -1 and ends the message loop. The overrides only call their base members.
 */
using System;
using System.Windows.Forms;
using GasCommon;

namespace acQuireDirectClient
{
    class CustomApplicationContext : ApplicationContext
    {
        public CustomApplicationContext()
        {
            if (Globals.ShowMonitorUI)
            {
                // Reuses the viewer that Program creates during startup configuration; a new one
                // is built only if that field is still null.
                if (Globals.frmLogViewer == null)
                    Globals.frmLogViewer = new FrmLogViewer();
                Globals.frmLogViewer.Show();
                Globals.frmLogViewer.Activate();
            }

            Globals.bridgeApp                   = new BridgeApp(Globals.HostAddress, Globals.Port);
            Globals.bridgeApp.IdleTimeLimit     = Globals.DisconnectedTimeLimit;
            try
            {
                Globals.bridgeApp.StartGLMClient();
            }
            catch ( Exception ex )
            {
                Utilities.Logging.LogInfo(this, $"{ex}");
                Globals.AppShutdown(ex);
            }
        }
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
        protected override void Dispose( bool disposing)
        {
            base.Dispose(disposing);
        }
        protected override void ExitThreadCore()
        {
            base.ExitThreadCore();
        }
        protected override void OnMainFormClosed(object sender, EventArgs e)
        {
            base.OnMainFormClosed(sender, e);
        }
    }
}
