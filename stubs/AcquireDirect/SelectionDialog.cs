// Replacement for the data-capture library's selection dialog: the data folder and the
// destination grid's EPSG code, OK or Cancel.
using Acquire.Direct.Settings;

namespace Acquire.Direct
{
    class SelectionDialog : Form
    {
        // The folder box wraps rather than scrolls: Mono can hang scrolling a text box on this thread.
        readonly TextBox folder = new TextBox { Left = 140, Top = 12, Width = 320, Height = 80, Multiline = true };
        readonly TextBox epsg = new TextBox { Left = 140, Top = 104, Width = 100 };

        public SelectionDialog(OperationMode mode, string currentFolder, int currentEpsg)
        {
            Text = $"Select {mode} data";
            ClientSize = new System.Drawing.Size(480, 180);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            folder.Text = currentFolder;
            epsg.Text = currentEpsg == 0 ? "" : currentEpsg.ToString();
            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Left = 300, Top = 140 };
            var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Left = 385, Top = 140 };
            Controls.AddRange(new Control[]
            {
                new Label { Text = "Data folder", Left = 12, Top = 15, Width = 120 }, folder,
                new Label { Text = "Grid EPSG code", Left = 12, Top = 107, Width = 120 }, epsg, ok, cancel
            });
            AcceptButton = ok;
            CancelButton = cancel;
        }

        public string Folder => folder.Text.Trim();
        public string Epsg => epsg.Text.Trim();
    }
}
