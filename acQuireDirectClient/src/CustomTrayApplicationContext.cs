/*
 * Runs the app as a tray icon with a Settings, About and Exit menu, and starts the bridge client
 * the same way the windowless context does. Settings, which a left double-click also opens, and
 * About are modal dialogs held in fields while open. A repeat request activates the open dialog
 * instead of creating a second one. Each field is cleared after its dialog closes and is disposed.
 * Exit marks the bridge as shutting down before asking Globals to end the application.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Application = System.Windows.Forms.Application;
using MouseEventArgs = System.Windows.Forms.MouseEventArgs;


namespace acQuireDirectClient
{
    class CustomTrayApplicationContext : TrayIconApplicationContext
    {
        public CustomTrayApplicationContext()
        {
            TrayIcon.Icon = acQuireDirectClient.Properties.Resources.app16;

            // Settings is bolded, which marks it as the same action a left double-click on the
            // icon performs.
            ContextMenu.Items.Add("&Settings...", null, SettingsContextMenuClickHandler).Font = new Font(ContextMenu.Font, FontStyle.Bold);
            ContextMenu.Items.Add("-");
            ContextMenu.Items.Add("&About...", null, AboutContextMenuClickHandler);
            ContextMenu.Items.Add("-");
            ContextMenu.Items.Add("E&xit", null, ExitContextMenuClickHandler);

            Globals.bridgeApp = new BridgeApp(Globals.HostAddress, Globals.Port);
            Globals.bridgeApp.IdleTimeLimit = Globals.DisconnectedTimeLimit;
            try
            {
                Globals.bridgeApp.StartGLMClient();
                FlashBalloonTip();
            }
            catch (Exception ex)
            {
                // The balloon tip is flashed on the failure path too, before AppShutdown(ex) sets
                // exit code -1 and calls Application.Exit.
                FlashBalloonTip();
                Globals.AppShutdown(ex);
            }
        }


        protected override void OnTrayIconClick(MouseEventArgs e)
        {
            base.OnTrayIconClick(e);
        }

        protected override void OnTrayIconDoubleClick(MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
                ShowSettings();

            base.OnTrayIconDoubleClick(e);
        }

        private void AboutContextMenuClickHandler(object sender, EventArgs eventArgs)
        {
            if (_aboutDialog == null)
            {
                using (_aboutDialog = new AboutDialog())
                    _aboutDialog.ShowDialog();
                
                // Cleared after the using block has disposed the dialog, so the next click builds
                // a fresh one rather than touching a disposed form.
                _aboutDialog = null;
            }
            else
                _aboutDialog.Activate();
        }
        private void ExitContextMenuClickHandler(object sender, EventArgs eventArgs)
        {
            Utilities.Logging.LogInfo(this, "Shutting down");
            // The status is changed before AppShutdown, which sets exit code 0 and calls
            // Application.Exit.
            Globals.bridgeApp.GLMStatus = GasCommon.GLM.GLMClient_Base.GLMStatusEnum.ShuttingDown;
            Globals.AppShutdown();
        }

        private void SettingsContextMenuClickHandler(object sender, EventArgs eventArgs)
        {
            ShowSettings();
        }
        private void ShowSettings()
        {
            if (_settingsDialog == null)
            {
                using (_settingsDialog = new SettingsDialog())
                    _settingsDialog.ShowDialog();
                
                _settingsDialog = null;
            }
            else
                _settingsDialog.Activate();
        }
        private AboutDialog? _aboutDialog;
        private SettingsDialog? _settingsDialog;
    }
}
