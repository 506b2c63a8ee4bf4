/*
 * Builds small message dialogs. InfoDialog lays out a label and an OK button sized to the text.
 * AboutDialog and SettingsDialog only supply a title and text, read once from Application and
 * Globals when they are constructed.
 */
namespace acQuireDirectClient
{
    /// <summary>
    /// A fixed dialog showing lines of text with an OK button.
    /// </summary>
    public class InfoDialog : Form
    {
        /// <summary>
        /// Protected, so only subclasses pass in the title and text.
        /// </summary>
        protected InfoDialog(string title, string text)
        {
            Text = title;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            MaximizeBox = MinimizeBox = false;
            var label = new Label { Text = text, AutoSize = true, Location = new Point(12, 12) };
            Controls.Add(label);
            // The width is the text width but at least 200, plus a margin of 24; the height adds
            // 60 to make room for the button.
            ClientSize = new Size(Math.Max(label.PreferredWidth, 200) + 24, label.PreferredHeight + 60);
            // The button sits 87 in from the right and 35 up from the bottom, so a 150-wide label
            // gives a client width of 224 and a button at x 137.
            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(ClientSize.Width - 87, ClientSize.Height - 35) };
            Controls.Add(ok);
            AcceptButton = ok;
        }
    }

    public class AboutDialog : InfoDialog
    {
        public AboutDialog() : base("About " + Application.ProductName,
            $"{Application.ProductName}\nBuild {Globals.BuildID}\nVersion {typeof(AboutDialog).Assembly.GetName().Version}")
        {
        }
    }

    /// <summary>
    /// The settings the program runs with, from App.config and the command line.
    /// </summary>
    public class SettingsDialog : InfoDialog
    {
        public SettingsDialog() : base(Application.ProductName + " settings",
            $"Host: {Globals.HostAddress}\nPort: {Globals.Port}\nShowMonitorUI: {Globals.ShowMonitorUI}\n" +
            $"DisconnectedTimeLimit: {Globals.DisconnectedTimeLimit} ms\nSaveMessages: {Globals.SaveMessages}\n" +
            $"SaveMessagesFolder: {Globals.SaveMessagesFolder}\nDebug_ReturnMessagePath: {Globals.Debug_ReturnMessagePath}")
        {
        }
    }
}
