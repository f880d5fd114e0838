namespace RalteVia
{
    partial class AccountSettings
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AccountSettings));
            this.groupBoxAccount = new System.Windows.Forms.GroupBox();
            this.labelCurrentHandle = new System.Windows.Forms.Label();
            this.pictureBoxTwitter = new System.Windows.Forms.PictureBox();
            this.groupBoxFollowRules = new System.Windows.Forms.GroupBox();
            this.pictureBoxKloutFollow = new System.Windows.Forms.PictureBox();
            this.numericUpDownKloutFollowThreshold = new System.Windows.Forms.NumericUpDown();
            this.numericUpDownFollowLimit = new System.Windows.Forms.NumericUpDown();
            this.listBoxFollowExceptions = new System.Windows.Forms.ListBox();
            this.checkBoxUseFollowKlout = new System.Windows.Forms.CheckBox();
            this.buttonRemoveFollowException = new System.Windows.Forms.Button();
            this.buttonAddFollowException = new System.Windows.Forms.Button();
            this.labelFollowLimit = new System.Windows.Forms.Label();
            this.labelFollowExcept = new System.Windows.Forms.Label();
            this.checkBoxAutoFollow = new System.Windows.Forms.CheckBox();
            this.groupBoxRemoveRules = new System.Windows.Forms.GroupBox();
            this.pictureBoxKloutRemove = new System.Windows.Forms.PictureBox();
            this.numericUpDownKloutRemoveThreshold = new System.Windows.Forms.NumericUpDown();
            this.numericUpDownRemoveLimit = new System.Windows.Forms.NumericUpDown();
            this.checkedListBoxLists = new System.Windows.Forms.CheckedListBox();
            this.listBoxRemoveExceptions = new System.Windows.Forms.ListBox();
            this.numericUpDownAfter = new System.Windows.Forms.NumericUpDown();
            this.checkBoxUseRemoveKlout = new System.Windows.Forms.CheckBox();
            this.buttonRefreshRemoveExceptionLists = new System.Windows.Forms.Button();
            this.labelRemoveLimit = new System.Windows.Forms.Label();
            this.labelDays = new System.Windows.Forms.Label();
            this.labelAfter = new System.Windows.Forms.Label();
            this.buttonRemoveRemoveException = new System.Windows.Forms.Button();
            this.buttonAddRemoveException = new System.Windows.Forms.Button();
            this.labelRemoveExcept = new System.Windows.Forms.Label();
            this.checkBoxAutoRemove = new System.Windows.Forms.CheckBox();
            this.buttonOK = new System.Windows.Forms.Button();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.toolTip = new System.Windows.Forms.ToolTip(this.components);
            this.groupBoxAccount.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxTwitter)).BeginInit();
            this.groupBoxFollowRules.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxKloutFollow)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownKloutFollowThreshold)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownFollowLimit)).BeginInit();
            this.groupBoxRemoveRules.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxKloutRemove)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownKloutRemoveThreshold)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownRemoveLimit)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownAfter)).BeginInit();
            this.SuspendLayout();
            // 
            // groupBoxAccount
            // 
            this.groupBoxAccount.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.groupBoxAccount.Controls.Add(this.labelCurrentHandle);
            this.groupBoxAccount.Controls.Add(this.pictureBoxTwitter);
            this.groupBoxAccount.Location = new System.Drawing.Point(12, 12);
            this.groupBoxAccount.Name = "groupBoxAccount";
            this.groupBoxAccount.Size = new System.Drawing.Size(456, 58);
            this.groupBoxAccount.TabIndex = 0;
            this.groupBoxAccount.TabStop = false;
            this.groupBoxAccount.Text = " Account ";
            // 
            // labelCurrentHandle
            // 
            this.labelCurrentHandle.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.labelCurrentHandle.Location = new System.Drawing.Point(177, 21);
            this.labelCurrentHandle.Name = "labelCurrentHandle";
            this.labelCurrentHandle.Size = new System.Drawing.Size(268, 24);
            this.labelCurrentHandle.TabIndex = 0;
            this.labelCurrentHandle.Text = "label1";
            this.labelCurrentHandle.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // pictureBoxTwitter
            // 
            this.pictureBoxTwitter.Cursor = System.Windows.Forms.Cursors.Hand;
            this.pictureBoxTwitter.Image = global::RalteVia.Properties.Resources.Sign_in_with_Twitter_lighter;
            this.pictureBoxTwitter.Location = new System.Drawing.Point(13, 21);
            this.pictureBoxTwitter.Name = "pictureBoxTwitter";
            this.pictureBoxTwitter.Size = new System.Drawing.Size(151, 24);
            this.pictureBoxTwitter.TabIndex = 0;
            this.pictureBoxTwitter.TabStop = false;
            this.toolTip.SetToolTip(this.pictureBoxTwitter, "Click to enter or change your Twitter account credentials.");
            this.pictureBoxTwitter.Click += new System.EventHandler(this.pictureBoxTwitter_Click);
            // 
            // groupBoxFollowRules
            // 
            this.groupBoxFollowRules.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left)));
            this.groupBoxFollowRules.Controls.Add(this.numericUpDownKloutFollowThreshold);
            this.groupBoxFollowRules.Controls.Add(this.pictureBoxKloutFollow);
            this.groupBoxFollowRules.Controls.Add(this.numericUpDownFollowLimit);
            this.groupBoxFollowRules.Controls.Add(this.listBoxFollowExceptions);
            this.groupBoxFollowRules.Controls.Add(this.checkBoxUseFollowKlout);
            this.groupBoxFollowRules.Controls.Add(this.buttonRemoveFollowException);
            this.groupBoxFollowRules.Controls.Add(this.buttonAddFollowException);
            this.groupBoxFollowRules.Controls.Add(this.labelFollowLimit);
            this.groupBoxFollowRules.Controls.Add(this.labelFollowExcept);
            this.groupBoxFollowRules.Controls.Add(this.checkBoxAutoFollow);
            this.groupBoxFollowRules.Location = new System.Drawing.Point(12, 78);
            this.groupBoxFollowRules.Name = "groupBoxFollowRules";
            this.groupBoxFollowRules.Size = new System.Drawing.Size(225, 375);
            this.groupBoxFollowRules.TabIndex = 1;
            this.groupBoxFollowRules.TabStop = false;
            this.groupBoxFollowRules.Text = " Follow Rules ";
            // 
            // pictureBoxKloutFollow
            // 
            this.pictureBoxKloutFollow.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.pictureBoxKloutFollow.Cursor = System.Windows.Forms.Cursors.Hand;
            this.pictureBoxKloutFollow.Image = global::RalteVia.Properties.Resources.klout_16;
            this.pictureBoxKloutFollow.Location = new System.Drawing.Point(111, 344);
            this.pictureBoxKloutFollow.Name = "pictureBoxKloutFollow";
            this.pictureBoxKloutFollow.Size = new System.Drawing.Size(22, 16);
            this.pictureBoxKloutFollow.TabIndex = 14;
            this.pictureBoxKloutFollow.TabStop = false;
            this.pictureBoxKloutFollow.Click += new System.EventHandler(this.pictureBoxKloutFollow_Click);
            // 
            // numericUpDownKloutFollowThreshold
            // 
            this.numericUpDownKloutFollowThreshold.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            this.numericUpDownKloutFollowThreshold.DecimalPlaces = 2;
            this.numericUpDownKloutFollowThreshold.Location = new System.Drawing.Point(139, 342);
            this.numericUpDownKloutFollowThreshold.Name = "numericUpDownKloutFollowThreshold";
            this.numericUpDownKloutFollowThreshold.Size = new System.Drawing.Size(75, 22);
            this.numericUpDownKloutFollowThreshold.TabIndex = 8;
            this.toolTip.SetToolTip(this.numericUpDownKloutFollowThreshold, "Choose the Klout score to use as the follow threshold.");
            // 
            // numericUpDownFollowLimit
            // 
            this.numericUpDownFollowLimit.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            this.numericUpDownFollowLimit.Location = new System.Drawing.Point(139, 314);
            this.numericUpDownFollowLimit.Maximum = new decimal(new int[] {
            1000,
            0,
            0,
            0});
            this.numericUpDownFollowLimit.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.numericUpDownFollowLimit.Name = "numericUpDownFollowLimit";
            this.numericUpDownFollowLimit.Size = new System.Drawing.Size(75, 22);
            this.numericUpDownFollowLimit.TabIndex = 6;
            this.toolTip.SetToolTip(this.numericUpDownFollowLimit, "Choose the maximum number of follows each time you process rules for this account" +
        ".");
            this.numericUpDownFollowLimit.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            // 
            // listBoxFollowExceptions
            // 
            this.listBoxFollowExceptions.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.listBoxFollowExceptions.FormattingEnabled = true;
            this.listBoxFollowExceptions.HorizontalScrollbar = true;
            this.listBoxFollowExceptions.Location = new System.Drawing.Point(13, 105);
            this.listBoxFollowExceptions.Name = "listBoxFollowExceptions";
            this.listBoxFollowExceptions.Size = new System.Drawing.Size(120, 108);
            this.listBoxFollowExceptions.TabIndex = 2;
            this.listBoxFollowExceptions.SelectedIndexChanged += new System.EventHandler(this.listBoxFollowExceptions_SelectedIndexChanged);
            // 
            // checkBoxUseFollowKlout
            // 
            this.checkBoxUseFollowKlout.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.checkBoxUseFollowKlout.AutoSize = true;
            this.checkBoxUseFollowKlout.Location = new System.Drawing.Point(13, 343);
            this.checkBoxUseFollowKlout.Name = "checkBoxUseFollowKlout";
            this.checkBoxUseFollowKlout.Size = new System.Drawing.Size(79, 17);
            this.checkBoxUseFollowKlout.TabIndex = 7;
            this.checkBoxUseFollowKlout.Text = "Min &Klout:";
            this.toolTip.SetToolTip(this.checkBoxUseFollowKlout, "Check to only follow back when a follower\'s Klout score is above a threshold.");
            this.checkBoxUseFollowKlout.UseVisualStyleBackColor = true;
            this.checkBoxUseFollowKlout.CheckedChanged += new System.EventHandler(this.checkBoxUseFollowKlout_CheckedChanged);
            // 
            // buttonRemoveFollowException
            // 
            this.buttonRemoveFollowException.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonRemoveFollowException.Location = new System.Drawing.Point(139, 134);
            this.buttonRemoveFollowException.Name = "buttonRemoveFollowException";
            this.buttonRemoveFollowException.Size = new System.Drawing.Size(75, 23);
            this.buttonRemoveFollowException.TabIndex = 4;
            this.buttonRemoveFollowException.Text = "&Remove";
            this.toolTip.SetToolTip(this.buttonRemoveFollowException, "Click to remove the selected follow exception.");
            this.buttonRemoveFollowException.UseVisualStyleBackColor = true;
            this.buttonRemoveFollowException.Click += new System.EventHandler(this.buttonRemoveFollowException_Click);
            // 
            // buttonAddFollowException
            // 
            this.buttonAddFollowException.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonAddFollowException.Location = new System.Drawing.Point(139, 105);
            this.buttonAddFollowException.Name = "buttonAddFollowException";
            this.buttonAddFollowException.Size = new System.Drawing.Size(75, 23);
            this.buttonAddFollowException.TabIndex = 3;
            this.buttonAddFollowException.Text = "&Add...";
            this.toolTip.SetToolTip(this.buttonAddFollowException, "Click to add a follow exception.");
            this.buttonAddFollowException.UseVisualStyleBackColor = true;
            this.buttonAddFollowException.Click += new System.EventHandler(this.buttonAddFollowException_Click);
            // 
            // labelFollowLimit
            // 
            this.labelFollowLimit.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.labelFollowLimit.AutoSize = true;
            this.labelFollowLimit.Location = new System.Drawing.Point(10, 316);
            this.labelFollowLimit.Name = "labelFollowLimit";
            this.labelFollowLimit.Size = new System.Drawing.Size(119, 13);
            this.labelFollowLimit.TabIndex = 5;
            this.labelFollowLimit.Text = "Fo&llow Limit (per run):";
            // 
            // labelFollowExcept
            // 
            this.labelFollowExcept.AutoSize = true;
            this.labelFollowExcept.Location = new System.Drawing.Point(10, 89);
            this.labelFollowExcept.Name = "labelFollowExcept";
            this.labelFollowExcept.Size = new System.Drawing.Size(43, 13);
            this.labelFollowExcept.TabIndex = 1;
            this.labelFollowExcept.Text = "Except:";
            // 
            // checkBoxAutoFollow
            // 
            this.checkBoxAutoFollow.AutoSize = true;
            this.checkBoxAutoFollow.Location = new System.Drawing.Point(13, 28);
            this.checkBoxAutoFollow.Name = "checkBoxAutoFollow";
            this.checkBoxAutoFollow.Size = new System.Drawing.Size(187, 17);
            this.checkBoxAutoFollow.TabIndex = 0;
            this.checkBoxAutoFollow.Text = "&Follow anyone who follows me";
            this.toolTip.SetToolTip(this.checkBoxAutoFollow, "Check to enable automatic follow rules.");
            this.checkBoxAutoFollow.UseVisualStyleBackColor = true;
            this.checkBoxAutoFollow.CheckedChanged += new System.EventHandler(this.checkBoxAutoFollow_CheckedChanged);
            // 
            // groupBoxRemoveRules
            // 
            this.groupBoxRemoveRules.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.groupBoxRemoveRules.Controls.Add(this.numericUpDownKloutRemoveThreshold);
            this.groupBoxRemoveRules.Controls.Add(this.pictureBoxKloutRemove);
            this.groupBoxRemoveRules.Controls.Add(this.numericUpDownRemoveLimit);
            this.groupBoxRemoveRules.Controls.Add(this.checkedListBoxLists);
            this.groupBoxRemoveRules.Controls.Add(this.listBoxRemoveExceptions);
            this.groupBoxRemoveRules.Controls.Add(this.numericUpDownAfter);
            this.groupBoxRemoveRules.Controls.Add(this.checkBoxUseRemoveKlout);
            this.groupBoxRemoveRules.Controls.Add(this.buttonRefreshRemoveExceptionLists);
            this.groupBoxRemoveRules.Controls.Add(this.labelRemoveLimit);
            this.groupBoxRemoveRules.Controls.Add(this.labelDays);
            this.groupBoxRemoveRules.Controls.Add(this.labelAfter);
            this.groupBoxRemoveRules.Controls.Add(this.buttonRemoveRemoveException);
            this.groupBoxRemoveRules.Controls.Add(this.buttonAddRemoveException);
            this.groupBoxRemoveRules.Controls.Add(this.labelRemoveExcept);
            this.groupBoxRemoveRules.Controls.Add(this.checkBoxAutoRemove);
            this.groupBoxRemoveRules.Location = new System.Drawing.Point(243, 78);
            this.groupBoxRemoveRules.Name = "groupBoxRemoveRules";
            this.groupBoxRemoveRules.Size = new System.Drawing.Size(225, 375);
            this.groupBoxRemoveRules.TabIndex = 2;
            this.groupBoxRemoveRules.TabStop = false;
            this.groupBoxRemoveRules.Text = " Remove Rules ";
            // 
            // pictureBoxKloutRemove
            // 
            this.pictureBoxKloutRemove.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.pictureBoxKloutRemove.Cursor = System.Windows.Forms.Cursors.Hand;
            this.pictureBoxKloutRemove.Image = global::RalteVia.Properties.Resources.klout_16;
            this.pictureBoxKloutRemove.Location = new System.Drawing.Point(111, 344);
            this.pictureBoxKloutRemove.Name = "pictureBoxKloutRemove";
            this.pictureBoxKloutRemove.Size = new System.Drawing.Size(22, 16);
            this.pictureBoxKloutRemove.TabIndex = 15;
            this.pictureBoxKloutRemove.TabStop = false;
            this.pictureBoxKloutRemove.Click += new System.EventHandler(this.pictureBoxKloutRemove_Click);
            // 
            // numericUpDownKloutRemoveThreshold
            // 
            this.numericUpDownKloutRemoveThreshold.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            this.numericUpDownKloutRemoveThreshold.DecimalPlaces = 2;
            this.numericUpDownKloutRemoveThreshold.Location = new System.Drawing.Point(139, 342);
            this.numericUpDownKloutRemoveThreshold.Name = "numericUpDownKloutRemoveThreshold";
            this.numericUpDownKloutRemoveThreshold.Size = new System.Drawing.Size(73, 22);
            this.numericUpDownKloutRemoveThreshold.TabIndex = 13;
            this.toolTip.SetToolTip(this.numericUpDownKloutRemoveThreshold, "Choose the Klout score to use as the remove threshold.");
            // 
            // numericUpDownRemoveLimit
            // 
            this.numericUpDownRemoveLimit.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            this.numericUpDownRemoveLimit.Location = new System.Drawing.Point(139, 314);
            this.numericUpDownRemoveLimit.Maximum = new decimal(new int[] {
            1000,
            0,
            0,
            0});
            this.numericUpDownRemoveLimit.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.numericUpDownRemoveLimit.Name = "numericUpDownRemoveLimit";
            this.numericUpDownRemoveLimit.Size = new System.Drawing.Size(73, 22);
            this.numericUpDownRemoveLimit.TabIndex = 11;
            this.toolTip.SetToolTip(this.numericUpDownRemoveLimit, "Choose the maximum number of removes each time you process rules for this account" +
        ".");
            this.numericUpDownRemoveLimit.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            // 
            // checkedListBoxLists
            // 
            this.checkedListBoxLists.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.checkedListBoxLists.FormattingEnabled = true;
            this.checkedListBoxLists.Location = new System.Drawing.Point(13, 219);
            this.checkedListBoxLists.Name = "checkedListBoxLists";
            this.checkedListBoxLists.Size = new System.Drawing.Size(120, 72);
            this.checkedListBoxLists.Sorted = true;
            this.checkedListBoxLists.TabIndex = 8;
            this.toolTip.SetToolTip(this.checkedListBoxLists, "Check lists that should be remove exception (no member of a checked list will be " +
        "removed).");
            // 
            // listBoxRemoveExceptions
            // 
            this.listBoxRemoveExceptions.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.listBoxRemoveExceptions.FormattingEnabled = true;
            this.listBoxRemoveExceptions.HorizontalScrollbar = true;
            this.listBoxRemoveExceptions.Location = new System.Drawing.Point(13, 105);
            this.listBoxRemoveExceptions.Name = "listBoxRemoveExceptions";
            this.listBoxRemoveExceptions.Size = new System.Drawing.Size(120, 108);
            this.listBoxRemoveExceptions.TabIndex = 5;
            this.listBoxRemoveExceptions.SelectedIndexChanged += new System.EventHandler(this.listBoxRemoveExceptions_SelectedIndexChanged);
            // 
            // numericUpDownAfter
            // 
            this.numericUpDownAfter.Location = new System.Drawing.Point(48, 56);
            this.numericUpDownAfter.Maximum = new decimal(new int[] {
            30,
            0,
            0,
            0});
            this.numericUpDownAfter.Name = "numericUpDownAfter";
            this.numericUpDownAfter.Size = new System.Drawing.Size(66, 22);
            this.numericUpDownAfter.TabIndex = 2;
            this.toolTip.SetToolTip(this.numericUpDownAfter, "Choose the number of days to wait before removing a friend who is not following y" +
        "ou back.");
            // 
            // checkBoxUseRemoveKlout
            // 
            this.checkBoxUseRemoveKlout.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.checkBoxUseRemoveKlout.AutoSize = true;
            this.checkBoxUseRemoveKlout.Location = new System.Drawing.Point(11, 343);
            this.checkBoxUseRemoveKlout.Name = "checkBoxUseRemoveKlout";
            this.checkBoxUseRemoveKlout.Size = new System.Drawing.Size(79, 17);
            this.checkBoxUseRemoveKlout.TabIndex = 12;
            this.checkBoxUseRemoveKlout.Text = "Min Klo&ut:";
            this.toolTip.SetToolTip(this.checkBoxUseRemoveKlout, "Check to remove friends whose Klout score is below a threshold even if they are f" +
        "ollowing you.");
            this.checkBoxUseRemoveKlout.UseVisualStyleBackColor = true;
            this.checkBoxUseRemoveKlout.CheckedChanged += new System.EventHandler(this.checkBoxUseRemoveKlout_CheckedChanged);
            // 
            // buttonRefreshRemoveExceptionLists
            // 
            this.buttonRefreshRemoveExceptionLists.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonRefreshRemoveExceptionLists.Location = new System.Drawing.Point(137, 219);
            this.buttonRefreshRemoveExceptionLists.Name = "buttonRefreshRemoveExceptionLists";
            this.buttonRefreshRemoveExceptionLists.Size = new System.Drawing.Size(75, 23);
            this.buttonRefreshRemoveExceptionLists.TabIndex = 9;
            this.buttonRefreshRemoveExceptionLists.Text = "Refres&h";
            this.toolTip.SetToolTip(this.buttonRefreshRemoveExceptionLists, "Click to refresh your lists.");
            this.buttonRefreshRemoveExceptionLists.UseVisualStyleBackColor = true;
            this.buttonRefreshRemoveExceptionLists.Click += new System.EventHandler(this.buttonRefreshRemoveExceptionLists_Click);
            // 
            // labelRemoveLimit
            // 
            this.labelRemoveLimit.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.labelRemoveLimit.AutoSize = true;
            this.labelRemoveLimit.Location = new System.Drawing.Point(9, 316);
            this.labelRemoveLimit.Name = "labelRemoveLimit";
            this.labelRemoveLimit.Size = new System.Drawing.Size(124, 13);
            this.labelRemoveLimit.TabIndex = 10;
            this.labelRemoveLimit.Text = "Rem&ove Limit (per run):";
            // 
            // labelDays
            // 
            this.labelDays.AutoSize = true;
            this.labelDays.Location = new System.Drawing.Point(120, 58);
            this.labelDays.Name = "labelDays";
            this.labelDays.Size = new System.Drawing.Size(31, 13);
            this.labelDays.TabIndex = 3;
            this.labelDays.Text = "Days";
            // 
            // labelAfter
            // 
            this.labelAfter.AutoSize = true;
            this.labelAfter.Location = new System.Drawing.Point(10, 58);
            this.labelAfter.Name = "labelAfter";
            this.labelAfter.Size = new System.Drawing.Size(32, 13);
            this.labelAfter.TabIndex = 1;
            this.labelAfter.Text = "A&fter";
            // 
            // buttonRemoveRemoveException
            // 
            this.buttonRemoveRemoveException.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonRemoveRemoveException.Location = new System.Drawing.Point(139, 134);
            this.buttonRemoveRemoveException.Name = "buttonRemoveRemoveException";
            this.buttonRemoveRemoveException.Size = new System.Drawing.Size(75, 23);
            this.buttonRemoveRemoveException.TabIndex = 7;
            this.buttonRemoveRemoveException.Text = "Re&move";
            this.toolTip.SetToolTip(this.buttonRemoveRemoveException, "Click to remove the currently selected remove exception.");
            this.buttonRemoveRemoveException.UseVisualStyleBackColor = true;
            this.buttonRemoveRemoveException.Click += new System.EventHandler(this.buttonRemoveRemoveException_Click);
            // 
            // buttonAddRemoveException
            // 
            this.buttonAddRemoveException.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonAddRemoveException.Location = new System.Drawing.Point(139, 105);
            this.buttonAddRemoveException.Name = "buttonAddRemoveException";
            this.buttonAddRemoveException.Size = new System.Drawing.Size(75, 23);
            this.buttonAddRemoveException.TabIndex = 6;
            this.buttonAddRemoveException.Text = "A&dd...";
            this.toolTip.SetToolTip(this.buttonAddRemoveException, "Click to add a remove exception.");
            this.buttonAddRemoveException.UseVisualStyleBackColor = true;
            this.buttonAddRemoveException.Click += new System.EventHandler(this.buttonAddRemoveException_Click);
            // 
            // labelRemoveExcept
            // 
            this.labelRemoveExcept.AutoSize = true;
            this.labelRemoveExcept.Location = new System.Drawing.Point(10, 89);
            this.labelRemoveExcept.Name = "labelRemoveExcept";
            this.labelRemoveExcept.Size = new System.Drawing.Size(43, 13);
            this.labelRemoveExcept.TabIndex = 4;
            this.labelRemoveExcept.Text = "Except:";
            // 
            // checkBoxAutoRemove
            // 
            this.checkBoxAutoRemove.AutoSize = true;
            this.checkBoxAutoRemove.Location = new System.Drawing.Point(13, 28);
            this.checkBoxAutoRemove.Name = "checkBoxAutoRemove";
            this.checkBoxAutoRemove.Size = new System.Drawing.Size(199, 17);
            this.checkBoxAutoRemove.TabIndex = 0;
            this.checkBoxAutoRemove.Text = "R&emove anyone not following me";
            this.toolTip.SetToolTip(this.checkBoxAutoRemove, "Check to enable remove rules.");
            this.checkBoxAutoRemove.UseVisualStyleBackColor = true;
            this.checkBoxAutoRemove.CheckedChanged += new System.EventHandler(this.checkBoxAutoRemove_CheckedChanged);
            // 
            // buttonOK
            // 
            this.buttonOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonOK.Location = new System.Drawing.Point(312, 459);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new System.Drawing.Size(75, 23);
            this.buttonOK.TabIndex = 3;
            this.buttonOK.Text = "OK";
            this.buttonOK.UseVisualStyleBackColor = true;
            this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
            // 
            // buttonCancel
            // 
            this.buttonCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonCancel.Location = new System.Drawing.Point(393, 459);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(75, 23);
            this.buttonCancel.TabIndex = 4;
            this.buttonCancel.Text = "Cancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
            // 
            // AccountSettings
            // 
            this.AcceptButton = this.buttonOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new System.Drawing.Size(482, 497);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.buttonOK);
            this.Controls.Add(this.groupBoxRemoveRules);
            this.Controls.Add(this.groupBoxFollowRules);
            this.Controls.Add(this.groupBoxAccount);
            this.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(498, 535);
            this.Name = "AccountSettings";
            this.ShowInTaskbar = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Show;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "RalteVia";
            this.Load += new System.EventHandler(this.AccountSettings_Load);
            this.groupBoxAccount.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxTwitter)).EndInit();
            this.groupBoxFollowRules.ResumeLayout(false);
            this.groupBoxFollowRules.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxKloutFollow)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownKloutFollowThreshold)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownFollowLimit)).EndInit();
            this.groupBoxRemoveRules.ResumeLayout(false);
            this.groupBoxRemoveRules.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxKloutRemove)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownKloutRemoveThreshold)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownRemoveLimit)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownAfter)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.GroupBox groupBoxAccount;
        private System.Windows.Forms.GroupBox groupBoxFollowRules;
        private System.Windows.Forms.CheckBox checkBoxAutoFollow;
        private System.Windows.Forms.Label labelFollowExcept;
        private System.Windows.Forms.ListBox listBoxFollowExceptions;
        private System.Windows.Forms.Button buttonRemoveFollowException;
        private System.Windows.Forms.Button buttonAddFollowException;
        private System.Windows.Forms.GroupBox groupBoxRemoveRules;
        private System.Windows.Forms.Button buttonRemoveRemoveException;
        private System.Windows.Forms.Button buttonAddRemoveException;
        private System.Windows.Forms.ListBox listBoxRemoveExceptions;
        private System.Windows.Forms.Label labelRemoveExcept;
        private System.Windows.Forms.CheckBox checkBoxAutoRemove;
        private System.Windows.Forms.Label labelDays;
        private System.Windows.Forms.Label labelAfter;
        private System.Windows.Forms.NumericUpDown numericUpDownAfter;
        private System.Windows.Forms.Button buttonOK;
        private System.Windows.Forms.Button buttonCancel;
        private System.Windows.Forms.Label labelFollowLimit;
        private System.Windows.Forms.Label labelRemoveLimit;
        private System.Windows.Forms.NumericUpDown numericUpDownFollowLimit;
        private System.Windows.Forms.NumericUpDown numericUpDownRemoveLimit;
        private System.Windows.Forms.PictureBox pictureBoxTwitter;
        private System.Windows.Forms.Label labelCurrentHandle;
        private System.Windows.Forms.CheckedListBox checkedListBoxLists;
        private System.Windows.Forms.Button buttonRefreshRemoveExceptionLists;
        private System.Windows.Forms.NumericUpDown numericUpDownKloutFollowThreshold;
        private System.Windows.Forms.CheckBox checkBoxUseFollowKlout;
        private System.Windows.Forms.NumericUpDown numericUpDownKloutRemoveThreshold;
        private System.Windows.Forms.CheckBox checkBoxUseRemoveKlout;
        private System.Windows.Forms.ToolTip toolTip;
        private System.Windows.Forms.PictureBox pictureBoxKloutFollow;
        private System.Windows.Forms.PictureBox pictureBoxKloutRemove;
    }
}
