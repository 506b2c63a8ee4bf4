/*
 * Gives the user a configured acQuire Direct connection in one of two ways: by loading an existing
 * selection file, or by building a new selection in the external selection dialog in Point or
 * Drillhole mode. Every path goes through one of the two CreateConnection overloads, which replace
 * acquireConnection and apply AcquireHelper.ConfigureSettings to it. Two radio buttons decide
 * which panel of controls is enabled. When OK closes the form, acquireConnection and ViewName hold
 * the result. Cancel sets acquireConnection to null before closing.
 */
using Acquire.Direct;
using Acquire.Direct.Settings;

namespace acQuireDirectClient
{
    public partial class MainForm : Form
    {
        public List<string> SelectedColumns = new List<string>();

        public int MaxRows = -1;

        public string ViewName = "";

        /// <summary>
        /// Created once in the constructor and used as the factory for every connection.
        /// acquireConnection is replaced each time a file is picked or edited, or a new selection
        /// is created.
        /// </summary>
        public readonly IAcquireDirect acquireDirect;
        public IAcquireDirectConnection acquireConnection;

        public MainForm()
        {
            InitializeComponent();

            acquireDirect = AcquireDirectFactory.CreateAcquireDirect();
            this.ViewName = "";
        }

        /// <summary>
        /// Resets ViewName and forces the existing-file mode each time the form is shown. The
        /// explicit SetNewOrExistingScreenControls call covers the case where radioButton1 is
        /// already checked, because then no CheckedChanged event fires.
        /// </summary>
        private void MainForm_Shown(object sender, EventArgs e)
        {
            this.BringWindowToFront();
            this.ViewName = "";
            this.radioButton1.Checked = true;
            this.radioButton2.Checked = false;
            this.SetNewOrExistingScreenControls();
        }

        private void PickSelectionFile_Click(object sender, EventArgs e)
        {
            this.openFileDialog.Filter = @"Selection files (*.sel)|*.sel|All files (*.*)|*.*";
            // Seeds the dialog with the current path, so reopening it starts at the previously
            // chosen file.
            this.openFileDialog.FileName = this.selectionFileName.Text;
            try
            {
                if (this.openFileDialog.ShowDialog() == DialogResult.OK)
                {
                    Cursor.Current = Cursors.WaitCursor;
                    this.selectionFileName.Text = this.openFileDialog.FileName;
                    this.selectionFileName.Refresh();
                    // The connection is built before the buttons are enabled. If CreateConnection
                    // throws, the catch shows the message and OK, Edit and Save keep their
                    // previous state, although the text box already shows the new path.
                    this.CreateConnection(this.selectionFileName.Text);
                    this.ViewName = Path.GetFileNameWithoutExtension(this.selectionFileName.Text);
                    this.btnOK.Enabled = true;
                    this.btnEditSelection.Enabled = true;
                    this.btnSave.Enabled = true;
                    Cursor.Current = Cursors.Default;
                }
            }
            catch (Exception ex) when (ex is InvalidOperationException || ex is AcquireDirectException)
            {
                // The Cursor.Current reset at the end of the try is skipped on an exception, so
                // the cursor is restored here.
                Cursor = Cursors.Default;
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Used for new selections, while the string overload is used for existing files. Both
        /// apply ConfigureSettings right after creation, so every connection gets the same settings
        /// before its dialog is shown or it is saved.
        /// </summary>
        private void CreateConnection(OperationMode mode)
        {
            this.acquireConnection = this.acquireDirect.CreateConnection(mode, string.Empty);
            AcquireHelper.ConfigureSettings(this.acquireConnection);
        }

        private void CreateConnection(string SelectionFile)
        {
            Cursor = Cursors.WaitCursor;
            this.acquireConnection = this.acquireDirect.CreateConnection(SelectionFile);
            AcquireHelper.ConfigureSettings(this.acquireConnection);
            Cursor = Cursors.Default;
        }

        private void btnEditSelection_Click(object sender, EventArgs e)
        {
            // Editing needs a file name, so empty text does nothing.
            if (this.selectionFileName.Text == string.Empty)
            { return; }
            try
            {
                // Re-creates the connection from the file on disk, which replaces the previous
                // connection and any selection held only in it. The dialog result is then written
                // back to the same file only on OK.
                this.CreateConnection(this.selectionFileName.Text);
                DialogResult dialogResult = this.ShowAcquireDialogue();
                this.BringWindowToFront();
                if (dialogResult == DialogResult.OK)
                {
                    Cursor.Current = Cursors.WaitCursor;
                    this.SaveSelectionToFile(this.selectionFileName.Text);
                    Cursor.Current = Cursors.Default;
                }
            }
            catch (AcquireDirectException ex)
            {
                this.BringWindowToFront();
                MessageBox.Show(ex.Message);
            }
        }

        private DialogResult ShowAcquireDialogue()
        {
            // The form is disabled while the external selection dialog is up so nothing here can
            // be clicked. It is enabled again before returning, also when the dialog throws.
            this.Enabled = false;
            DialogResult dialogResult;
            try
            {
                dialogResult = this.acquireConnection.ShowSelectionDialog();
            }
            finally
            {
                this.Enabled = true;
            }
            this.BringWindowToFront();
            return dialogResult;
        }

        private void btnCreateSelection_Click(object sender, EventArgs e)
        {
            // Point is the default if no radio button in the group is checked. Any checked button
            // not named rbPoint counts as Drillhole.
            OperationMode StartingMode = OperationMode.Point;
            foreach (Control c in this.grpDataType.Controls)
            {
                if (c is RadioButton)
                {
                    RadioButton rb = (RadioButton)c;
                    if (rb.Checked)
                    {
                        if (rb.Name == "rbPoint")
                        {
                            StartingMode = OperationMode.Point;
                        }
                        else
                        {
                            StartingMode = OperationMode.Drillhole;
                        }
                    }
                }
            }

            try
            {
                this.CreateConnection(StartingMode);
                if (this.ShowAcquireDialogue() == DialogResult.OK)
                {
                    // A new selection lives only in the connection until it is saved, so the file
                    // name is cleared and ViewName gets the fixed name "View1".
                    this.selectionFileName.Text = "";
                    this.ViewName = "View1";
                    this.btnOK.Enabled = true;
                    this.btnSave.Enabled = true;
                }
            }
            catch (AcquireDirectException ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void btnSaveCreated_Click(object sender, EventArgs e)
        {
            this.saveFileDialog.Filter = @"Selection files (*.sel)|*.sel|All files (*.*)|*.*";
            this.saveFileDialog.FileName = string.Empty;
            try
            {
                if (this.saveFileDialog.ShowDialog() == DialogResult.OK)
                {
                    this.selectionFileName.Text = this.saveFileDialog.FileName;
                    // On a failed save, ViewName and the Edit button stay unchanged, but the text
                    // box keeps the chosen path.
                    if (!this.SaveSelectionToFile(this.selectionFileName.Text))
                    { return; }
                    this.ViewName = Path.GetFileNameWithoutExtension(this.selectionFileName.Text);
                    this.btnEditSelection.Enabled = true;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Returns false without a message for a null or empty path. Otherwise it writes the
        /// current connection's FullParametersData to filePath. A false result from SaveParams is
        /// thrown, so both kinds of failure share one message and the false return that callers
        /// check.
        /// </summary>
        private bool SaveSelectionToFile(string filePath)
        {
            if (String.IsNullOrEmpty(filePath))
            {
                return false;
            }

            try
            {
                if (!this.acquireConnection.SaveParams
                        (this.acquireConnection.FullParametersData, filePath))
                {
                    throw new Exception("Failed To Save Selection File");
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Failed to save the selection to: " + this.selectionFileName.Text + Environment.NewLine
                    + ex.Message);
                return false;
            }
            return true;
        }

        private void SaveSelectionToCustomFile_UNUSED()
        {
            this.saveFileDialog.Title = @"Save the selection to file ourselves";
            this.saveFileDialog.Filter = @"Selection files (*.bin)|*.bin|All files (*.*)|*.*";
            this.saveFileDialog.FileName = string.Empty;
            if (this.saveFileDialog.ShowDialog() == DialogResult.OK)
            {
                try
                {
                    IParamData paramData = this.acquireConnection.FullParametersData;

                    using (FileStream outStream = File.Create(this.saveFileDialog.FileName))
                    {
                        ExportSelection.SaveParams(outStream, paramData.Data);
                    }

                    using (FileStream inStream = File.Open(this.saveFileDialog.FileName, FileMode.Open))
                    {
                        IParamData inData = AcquireDirectFactory.CreateParamData();
                        IEnumerable<byte> readParams = ExportSelection.ReadParams(inStream);
                        foreach (var item in readParams)
                        {
                            inData.Data.Add(item);
                        }

                        this.acquireConnection.FullParametersData = inData;
                    }
                }
                catch (IOException ex)
                {
                    MessageBox.Show(ex.Message);
                }
            }
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            // OK does nothing until a connection exists.
            if (this.acquireConnection == null)
            {
                return;
            }

            this.Close();
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            // Clearing the connection lets the caller tell a cancelled dialog from a completed
            // selection.
            this.acquireConnection = null;

            this.Close();
        }

        private void radioButton1_CheckedChanged(object sender, EventArgs e)
        {
            if (this.radioButton1.Checked)
            {
                this.radioButton2.Checked = false;
            }
            this.SetNewOrExistingScreenControls();
        }

        private void radioButton2_CheckedChanged(object sender, EventArgs e)
        {
            this.SetNewOrExistingScreenControls();
        }

        /// <summary>
        /// Enables the panel that matches the checked radio button and disables the other. If
        /// neither button is checked, both panels keep their current state.
        /// </summary>
        private void SetNewOrExistingScreenControls()
        {
            if (this.radioButton1.Checked)
            {
                this.pnlExistingSelection.Enabled = true;
                this.pnlCreateNewSelection.Enabled = false;
            }
            if (this.radioButton2.Checked)
            {
                this.pnlExistingSelection.Enabled = false;
                this.pnlCreateNewSelection.Enabled = true;
            }
        }

        /// <summary>
        /// Activates the form, restores it from a minimized state and raises it in the z-order. It
        /// is called after the external selection dialog and when the form is first shown.
        /// </summary>
        private void BringWindowToFront()
        {
            this.Activate();
            this.WindowState = FormWindowState.Normal;
            this.BringToFront();
        }
    }
}
