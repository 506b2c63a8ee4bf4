namespace acQuireDirectClient {
    partial class MainForm {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
            btnOK = new Button();
            grpDataType = new GroupBox();
            rbDrillhole = new RadioButton();
            rbPoint = new RadioButton();
            btnCreateSelection = new Button();
            btnEditSelection = new Button();
            PickSelectionFile = new Button();
            label6 = new Label();
            selectionFileName = new TextBox();
            openFileDialog = new OpenFileDialog();
            saveFileDialog = new SaveFileDialog();
            btnSave = new Button();
            btnCancel = new Button();
            radioButton1 = new RadioButton();
            radioButton2 = new RadioButton();
            pnlExistingSelection = new Panel();
            label1 = new Label();
            pnlCreateNewSelection = new Panel();
            grpDataType.SuspendLayout();
            pnlExistingSelection.SuspendLayout();
            pnlCreateNewSelection.SuspendLayout();
            SuspendLayout();
            // 
            // btnOK
            // 
            btnOK.DialogResult = DialogResult.OK;
            btnOK.Enabled = false;
            btnOK.Image = Properties.Resources.ok_new;
            btnOK.ImageAlign = ContentAlignment.MiddleLeft;
            btnOK.Location = new Point(760, 648);
            btnOK.Margin = new Padding(6, 7, 6, 7);
            btnOK.Name = "btnOK";
            btnOK.Size = new Size(150, 65);
            btnOK.TabIndex = 8;
            btnOK.Text = "OK";
            btnOK.TextAlign = ContentAlignment.MiddleRight;
            btnOK.TextImageRelation = TextImageRelation.ImageBeforeText;
            btnOK.UseVisualStyleBackColor = true;
            btnOK.Click += btnOK_Click;
            // 
            // grpDataType
            // 
            grpDataType.Controls.Add(rbDrillhole);
            grpDataType.Controls.Add(rbPoint);
            grpDataType.Location = new Point(34, 35);
            grpDataType.Margin = new Padding(6, 7, 6, 7);
            grpDataType.Name = "grpDataType";
            grpDataType.Padding = new Padding(6, 7, 6, 7);
            grpDataType.Size = new Size(796, 150);
            grpDataType.TabIndex = 18;
            grpDataType.TabStop = false;
            grpDataType.Text = "Data Type";
            // 
            // rbDrillhole
            // 
            rbDrillhole.AutoSize = true;
            rbDrillhole.CheckAlign = ContentAlignment.MiddleRight;
            rbDrillhole.Location = new Point(650, 85);
            rbDrillhole.Margin = new Padding(6, 7, 6, 7);
            rbDrillhole.Name = "rbDrillhole";
            rbDrillhole.Size = new Size(115, 34);
            rbDrillhole.TabIndex = 1;
            rbDrillhole.TabStop = true;
            rbDrillhole.Text = "Drillhole";
            rbDrillhole.TextAlign = ContentAlignment.MiddleRight;
            rbDrillhole.UseVisualStyleBackColor = true;
            // 
            // rbPoint
            // 
            rbPoint.AutoSize = true;
            rbPoint.CheckAlign = ContentAlignment.MiddleRight;
            rbPoint.Checked = true;
            rbPoint.Location = new Point(600, 32);
            rbPoint.Margin = new Padding(6, 7, 6, 7);
            rbPoint.Name = "rbPoint";
            rbPoint.Size = new Size(159, 34);
            rbPoint.TabIndex = 0;
            rbPoint.TabStop = true;
            rbPoint.Text = "Point Sample";
            rbPoint.UseVisualStyleBackColor = true;
            // 
            // btnCreateSelection
            // 
            btnCreateSelection.Location = new Point(882, 53);
            btnCreateSelection.Margin = new Padding(6, 7, 6, 7);
            btnCreateSelection.Name = "btnCreateSelection";
            btnCreateSelection.Size = new Size(156, 65);
            btnCreateSelection.TabIndex = 17;
            btnCreateSelection.Text = "Create";
            btnCreateSelection.UseVisualStyleBackColor = true;
            btnCreateSelection.Click += btnCreateSelection_Click;
            // 
            // btnEditSelection
            // 
            btnEditSelection.Enabled = false;
            btnEditSelection.Location = new Point(882, 67);
            btnEditSelection.Margin = new Padding(6, 7, 6, 7);
            btnEditSelection.Name = "btnEditSelection";
            btnEditSelection.Size = new Size(156, 65);
            btnEditSelection.TabIndex = 15;
            btnEditSelection.Text = "Edit";
            btnEditSelection.UseVisualStyleBackColor = true;
            btnEditSelection.Click += btnEditSelection_Click;
            // 
            // PickSelectionFile
            // 
            PickSelectionFile.Location = new Point(770, 74);
            PickSelectionFile.Margin = new Padding(6, 7, 6, 7);
            PickSelectionFile.Name = "PickSelectionFile";
            PickSelectionFile.Size = new Size(62, 46);
            PickSelectionFile.TabIndex = 12;
            PickSelectionFile.Text = "...";
            PickSelectionFile.UseVisualStyleBackColor = true;
            PickSelectionFile.Click += PickSelectionFile_Click;
            // 
            // label6
            // 
            label6.AutoSize = true;
            label6.Location = new Point(84, 168);
            label6.Margin = new Padding(6, 0, 6, 0);
            label6.Name = "label6";
            label6.Size = new Size(0, 30);
            label6.TabIndex = 11;
            // 
            // selectionFileName
            // 
            selectionFileName.Location = new Point(36, 74);
            selectionFileName.Margin = new Padding(6, 7, 6, 7);
            selectionFileName.Name = "selectionFileName";
            selectionFileName.Size = new Size(730, 35);
            selectionFileName.TabIndex = 10;
            // 
            // openFileDialog
            // 
            openFileDialog.FileName = "openFileDialog";
            // 
            // btnSave
            // 
            btnSave.Enabled = false;
            btnSave.Location = new Point(882, 132);
            btnSave.Margin = new Padding(6, 7, 6, 7);
            btnSave.Name = "btnSave";
            btnSave.Size = new Size(156, 65);
            btnSave.TabIndex = 23;
            btnSave.Text = "Save to File";
            btnSave.UseVisualStyleBackColor = true;
            btnSave.Click += btnSaveCreated_Click;
            // 
            // btnCancel
            // 
            btnCancel.DialogResult = DialogResult.Cancel;
            btnCancel.Image = Properties.Resources.cancel;
            btnCancel.ImageAlign = ContentAlignment.MiddleLeft;
            btnCancel.Location = new Point(944, 648);
            btnCancel.Margin = new Padding(6, 7, 6, 7);
            btnCancel.Name = "btnCancel";
            btnCancel.Size = new Size(150, 65);
            btnCancel.TabIndex = 25;
            btnCancel.Text = "Cancel";
            btnCancel.TextAlign = ContentAlignment.MiddleRight;
            btnCancel.TextImageRelation = TextImageRelation.ImageBeforeText;
            btnCancel.UseVisualStyleBackColor = true;
            btnCancel.Click += btnCancel_Click;
            // 
            // radioButton1
            // 
            radioButton1.AutoSize = true;
            radioButton1.Checked = true;
            radioButton1.ImageAlign = ContentAlignment.TopRight;
            radioButton1.Location = new Point(56, 60);
            radioButton1.Margin = new Padding(6, 7, 6, 7);
            radioButton1.Name = "radioButton1";
            radioButton1.Size = new Size(300, 34);
            radioButton1.TabIndex = 26;
            radioButton1.TabStop = true;
            radioButton1.Text = "Use an existing selection file";
            radioButton1.UseVisualStyleBackColor = true;
            radioButton1.CheckedChanged += radioButton1_CheckedChanged;
            // 
            // radioButton2
            // 
            radioButton2.AutoSize = true;
            radioButton2.Checked = false;
            radioButton2.ImageAlign = ContentAlignment.TopRight;
            radioButton2.Location = new Point(56, 330);
            radioButton2.Margin = new Padding(6, 7, 6, 7);
            radioButton2.Name = "radioButton2";
            radioButton2.Size = new Size(247, 34);
            radioButton2.TabIndex = 27;
            radioButton2.TabStop = true;
            radioButton2.Text = "Create a new selection";
            radioButton2.UseVisualStyleBackColor = true;
            radioButton2.CheckedChanged += radioButton2_CheckedChanged;
            // 
            // pnlExistingSelection
            // 
            pnlExistingSelection.Controls.Add(label1);
            pnlExistingSelection.Controls.Add(selectionFileName);
            pnlExistingSelection.Controls.Add(btnEditSelection);
            pnlExistingSelection.Controls.Add(PickSelectionFile);
            pnlExistingSelection.Enabled = false;
            pnlExistingSelection.Location = new Point(56, 113);
            pnlExistingSelection.Margin = new Padding(6, 7, 6, 7);
            pnlExistingSelection.Name = "pnlExistingSelection";
            pnlExistingSelection.Size = new Size(1082, 152);
            pnlExistingSelection.TabIndex = 26;
            // 
            // label1
            // 
            label1.AutoSize = true;
            label1.Location = new Point(30, 28);
            label1.Margin = new Padding(6, 0, 6, 0);
            label1.Name = "label1";
            label1.Size = new Size(189, 30);
            label1.TabIndex = 20;
            label1.Text = "Pick a selection file";
            // 
            // pnlCreateNewSelection
            // 
            pnlCreateNewSelection.Controls.Add(btnCreateSelection);
            pnlCreateNewSelection.Controls.Add(grpDataType);
            pnlCreateNewSelection.Controls.Add(btnSave);
            pnlCreateNewSelection.Enabled = false;
            pnlCreateNewSelection.Location = new Point(56, 374);
            pnlCreateNewSelection.Margin = new Padding(6, 7, 6, 7);
            pnlCreateNewSelection.Name = "pnlCreateNewSelection";
            pnlCreateNewSelection.Size = new Size(1082, 233);
            pnlCreateNewSelection.TabIndex = 27;
            // 
            // MainForm
            // 
            AutoScaleDimensions = new SizeF(12F, 30F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(1154, 741);
            Controls.Add(radioButton2);
            Controls.Add(radioButton1);
            Controls.Add(pnlCreateNewSelection);
            Controls.Add(pnlExistingSelection);
            Controls.Add(btnCancel);
            Controls.Add(btnOK);
            Controls.Add(label6);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            Icon = (Icon)resources.GetObject("$this.Icon");
            Margin = new Padding(6, 7, 6, 7);
            Name = "MainForm";
            Text = "acQuireDirect for ioGAS";
            Shown += MainForm_Shown;
            grpDataType.ResumeLayout(false);
            grpDataType.PerformLayout();
            pnlExistingSelection.ResumeLayout(false);
            pnlExistingSelection.PerformLayout();
            pnlCreateNewSelection.ResumeLayout(false);
            ResumeLayout(false);
            PerformLayout();
        }

        #endregion

        private Button btnOK;
        private Button PickSelectionFile;
        private Label label6;
        private TextBox selectionFileName;
        private OpenFileDialog openFileDialog;
        private SaveFileDialog saveFileDialog;
        private Button btnEditSelection;
        private GroupBox grpDataType;
        private RadioButton rbDrillhole;
        private RadioButton rbPoint;
        private Button btnCreateSelection;
        private Button btnSave;
        private Button btnCancel;
        private RadioButton radioButton1;
        private RadioButton radioButton2;
        private Panel pnlExistingSelection;
        private Panel pnlCreateNewSelection;
        private Label label1;
    }
}
