namespace acQuireDirectClient
{
    /// <summary>
    /// An application context living in the notification area: a tray icon with a context menu.
    /// A left click shows the log viewer; the icon goes away when the application exits.
    /// </summary>
    class TrayIconApplicationContext : ApplicationContext
    {
        protected NotifyIcon TrayIcon { get; }
        protected ContextMenuStrip ContextMenu { get; }

        public TrayIconApplicationContext()
        {
            ContextMenu = new ContextMenuStrip();
            TrayIcon = new NotifyIcon { Text = Application.ProductName, ContextMenuStrip = ContextMenu, Visible = true };
            TrayIcon.MouseClick += (s, e) => OnTrayIconClick(e);
            TrayIcon.MouseDoubleClick += (s, e) => OnTrayIconDoubleClick(e);
            Application.ApplicationExit += (s, e) => TrayIcon.Dispose();
        }

        protected virtual void OnTrayIconClick(MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left && Globals.frmLogViewer != null)
            {
                Globals.frmLogViewer.Show();
                Globals.frmLogViewer.Activate();
            }
        }

        protected virtual void OnTrayIconDoubleClick(MouseEventArgs e)
        {
        }

        protected void FlashBalloonTip()
        {
            TrayIcon.ShowBalloonTip(3000, Application.ProductName, $"Linking to the host at {Globals.HostAddress}:{Globals.Port}", ToolTipIcon.Info);
        }
    }
}
