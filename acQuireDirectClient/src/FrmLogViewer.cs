using Utilities;

namespace acQuireDirectClient
{
    /// <summary>
    /// Lists the log lines as Logging writes them. Closing it only hides it, so it keeps
    /// collecting and can be shown again.
    /// </summary>
    public class FrmLogViewer : Form
    {
        readonly ListBox lines = new ListBox { Dock = DockStyle.Fill, HorizontalScrollbar = true, IntegralHeight = false };

        public FrmLogViewer()
        {
            Text = Application.ProductName + " log";
            ClientSize = new Size(900, 400);
            Controls.Add(lines);
            Logging.LineWritten += Add;
        }

        void Add(string line)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new Action<string>(Add), line);
                return;
            }
            lines.Items.Add(line);
            lines.TopIndex = lines.Items.Count - 1;
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            if (e.CloseReason == CloseReason.UserClosing)
            {
                e.Cancel = true;
                Hide();
            }
            base.OnFormClosing(e);
        }

        protected override void Dispose(bool disposing)
        {
            Logging.LineWritten -= Add;
            base.Dispose(disposing);
        }
    }
}
