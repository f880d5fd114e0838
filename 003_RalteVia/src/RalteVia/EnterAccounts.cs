using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace RalteVia
{
    /// <summary>
    /// Asks for one or more Twitter usernames, one a line or separated by commas or spaces.
    /// </summary>
    public class EnterAccounts : Form
    {
        private Label labelPrompt;
        private TextBox textBoxAccounts;
        private Button buttonOK;
        private Button buttonCancel;

        public EnterAccounts()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The names typed, without a leading '@'; empty entries are left out.
        /// </summary>
        public List<string> Accounts
        {
            get
            {
                List<string> accounts = new List<string>();
                foreach (string entry in textBoxAccounts.Text.Split(new char[] { '\r', '\n', ',', ' ', '\t', ';' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    string name = entry.Trim().TrimStart('@');
                    if (name.Length > 0)
                    {
                        accounts.Add(name);
                    }
                }
                return accounts;
            }
        }

        private void InitializeComponent()
        {
            this.labelPrompt = new Label();
            this.textBoxAccounts = new TextBox();
            this.buttonOK = new Button();
            this.buttonCancel = new Button();
            this.SuspendLayout();
            this.labelPrompt.Location = new Point(12, 9);
            this.labelPrompt.Size = new Size(260, 18);
            this.labelPrompt.Text = "Twitter usernames, one a line:";
            this.textBoxAccounts.AcceptsReturn = true;
            this.textBoxAccounts.Location = new Point(12, 30);
            this.textBoxAccounts.Multiline = true;
            this.textBoxAccounts.Name = "textBoxAccounts";
            this.textBoxAccounts.ScrollBars = ScrollBars.Vertical;
            this.textBoxAccounts.Size = new Size(260, 150);
            this.buttonOK.DialogResult = DialogResult.OK;
            this.buttonOK.Location = new Point(116, 190);
            this.buttonOK.Size = new Size(75, 23);
            this.buttonOK.Text = "OK";
            this.buttonCancel.DialogResult = DialogResult.Cancel;
            this.buttonCancel.Location = new Point(197, 190);
            this.buttonCancel.Size = new Size(75, 23);
            this.buttonCancel.Text = "Cancel";
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new Size(284, 225);
            this.Controls.Add(this.labelPrompt);
            this.Controls.Add(this.textBoxAccounts);
            this.Controls.Add(this.buttonOK);
            this.Controls.Add(this.buttonCancel);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "EnterAccounts";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Enter Accounts";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
