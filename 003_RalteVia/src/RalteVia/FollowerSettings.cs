using System;
using System.Drawing;
using System.Windows.Forms;

namespace RalteVia
{
    /// <summary>
    /// The settings window: the accounts (add, edit, delete), the unfollows of the selected account
    /// that await authorization, the Klout switch and a test run of the rules. OK saves everything,
    /// Cancel reloads the saved settings.
    /// </summary>
    public class FollowerSettings : Form
    {
        private Label labelAccounts;
        private ListBox listBoxAccounts;
        private Button buttonAdd;
        private Button buttonEdit;
        private Button buttonDelete;
        private Label labelCandidates;
        private CheckedListBox checkedListBoxCandidates;
        private CheckBox checkBoxEnableKlout;
        private Button buttonTest;
        private Button buttonOK;
        private Button buttonCancel;

        public FollowerSettings()
        {
            InitializeComponent();
        }

        private UserAccount SelectedAccount
        {
            get { return listBoxAccounts.SelectedItem as UserAccount; }
        }

        private void InitializeComponent()
        {
            this.labelAccounts = new Label();
            this.listBoxAccounts = new ListBox();
            this.buttonAdd = new Button();
            this.buttonEdit = new Button();
            this.buttonDelete = new Button();
            this.labelCandidates = new Label();
            this.checkedListBoxCandidates = new CheckedListBox();
            this.checkBoxEnableKlout = new CheckBox();
            this.buttonTest = new Button();
            this.buttonOK = new Button();
            this.buttonCancel = new Button();
            this.SuspendLayout();
            this.labelAccounts.Location = new Point(12, 9);
            this.labelAccounts.Size = new Size(200, 18);
            this.labelAccounts.Text = "Accounts:";
            this.listBoxAccounts.Location = new Point(12, 30);
            this.listBoxAccounts.Name = "listBoxAccounts";
            this.listBoxAccounts.Size = new Size(300, 120);
            this.listBoxAccounts.SelectedIndexChanged += new EventHandler(this.listBoxAccounts_SelectedIndexChanged);
            this.listBoxAccounts.DoubleClick += new EventHandler(this.buttonEdit_Click);
            this.buttonAdd.Location = new Point(320, 30);
            this.buttonAdd.Size = new Size(90, 23);
            this.buttonAdd.Text = "Add...";
            this.buttonAdd.Click += new EventHandler(this.buttonAdd_Click);
            this.buttonEdit.Location = new Point(320, 59);
            this.buttonEdit.Size = new Size(90, 23);
            this.buttonEdit.Text = "Edit...";
            this.buttonEdit.Click += new EventHandler(this.buttonEdit_Click);
            this.buttonDelete.Location = new Point(320, 88);
            this.buttonDelete.Size = new Size(90, 23);
            this.buttonDelete.Text = "Delete";
            this.buttonDelete.Click += new EventHandler(this.buttonDelete_Click);
            this.labelCandidates.Location = new Point(12, 160);
            this.labelCandidates.Size = new Size(300, 18);
            this.labelCandidates.Text = "Unfollows of this account (checked: authorized):";
            this.checkedListBoxCandidates.CheckOnClick = true;
            this.checkedListBoxCandidates.Location = new Point(12, 181);
            this.checkedListBoxCandidates.Name = "checkedListBoxCandidates";
            this.checkedListBoxCandidates.Size = new Size(300, 120);
            this.checkedListBoxCandidates.ItemCheck += new ItemCheckEventHandler(this.checkedListBoxCandidates_ItemCheck);
            this.checkBoxEnableKlout.Location = new Point(12, 311);
            this.checkBoxEnableKlout.Size = new Size(200, 20);
            this.checkBoxEnableKlout.Text = "Enable Klout rules";
            this.checkBoxEnableKlout.CheckedChanged += new EventHandler(this.checkBoxEnableKlout_CheckedChanged);
            this.buttonTest.Location = new Point(12, 341);
            this.buttonTest.Size = new Size(120, 23);
            this.buttonTest.Text = "Test Rules...";
            this.buttonTest.Click += new EventHandler(this.buttonTest_Click);
            this.buttonOK.Location = new Point(254, 341);
            this.buttonOK.Size = new Size(75, 23);
            this.buttonOK.Text = "OK";
            this.buttonOK.Click += new EventHandler(this.buttonOK_Click);
            this.buttonCancel.DialogResult = DialogResult.Cancel;
            this.buttonCancel.Location = new Point(335, 341);
            this.buttonCancel.Size = new Size(75, 23);
            this.buttonCancel.Text = "Cancel";
            this.buttonCancel.Click += new EventHandler(this.buttonCancel_Click);
            this.AcceptButton = this.buttonOK;
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new Size(422, 376);
            this.Controls.AddRange(new Control[] { this.labelAccounts, this.listBoxAccounts, this.buttonAdd, this.buttonEdit, this.buttonDelete,
                this.labelCandidates, this.checkedListBoxCandidates, this.checkBoxEnableKlout, this.buttonTest,
                this.buttonOK, this.buttonCancel });
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.Name = "FollowerSettings";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "RalteVia Settings";
            this.Load += new EventHandler(this.FollowerSettings_Load);
            this.FormClosing += new FormClosingEventHandler(this.FollowerSettings_FormClosing);
            this.ResumeLayout(false);
        }

        private void FollowerSettings_Load(object sender, EventArgs e)
        {
            checkBoxEnableKlout.Checked = UserSettings.Settings.EnableKlout;
            PopulateAccounts(null);
        }

        private void PopulateAccounts(UserAccount select)
        {
            listBoxAccounts.BeginUpdate();
            listBoxAccounts.Items.Clear();
            foreach (UserAccount account in UserSettings.Settings.AccountDictionary.Values)
            {
                listBoxAccounts.Items.Add(account);
            }
            listBoxAccounts.EndUpdate();
            if (select != null)
                listBoxAccounts.SelectedItem = select;
            else if (listBoxAccounts.Items.Count > 0)
                listBoxAccounts.SelectedIndex = 0;
            PopulateCandidates();
        }

        private void PopulateCandidates()
        {
            UserAccount account = SelectedAccount;
            buttonEdit.Enabled = buttonDelete.Enabled = account != null;
            checkedListBoxCandidates.BeginUpdate();
            checkedListBoxCandidates.Items.Clear();
            if (account != null)
            {
                account.SortRemoveList();
                foreach (RemoveCandidate candidate in account.RemoveCandidates)
                {
                    checkedListBoxCandidates.Items.Add(candidate, candidate.UserAuthorized);
                }
            }
            checkedListBoxCandidates.EndUpdate();
        }

        /// <summary>
        /// Keys the account by its (possibly new) username.
        /// </summary>
        private static void StoreAccount(UserAccount account)
        {
            foreach (var pair in UserSettings.Settings.AccountDictionary)
            {
                if (pair.Value == account)
                {
                    UserSettings.Settings.AccountDictionary.Remove(pair.Key);
                    break;
                }
            }
            UserSettings.Settings.AccountDictionary[account.Username.ToLowerInvariant()] = account;
        }

        private void listBoxAccounts_SelectedIndexChanged(object sender, EventArgs e)
        {
            PopulateCandidates();
        }

        private void buttonAdd_Click(object sender, EventArgs e)
        {
            UserAccount account = new UserAccount();
            using (AccountSettings dlg = new AccountSettings(account))
            {
                if (dlg.ShowDialog(this) == DialogResult.OK)
                {
                    StoreAccount(account);
                    PopulateAccounts(account);
                }
            }
        }

        private void buttonEdit_Click(object sender, EventArgs e)
        {
            UserAccount account = SelectedAccount;
            if (account == null)
                return;
            using (AccountSettings dlg = new AccountSettings(account))
            {
                dlg.ShowDialog(this);
                StoreAccount(account);
                PopulateAccounts(account);
            }
        }

        private void buttonDelete_Click(object sender, EventArgs e)
        {
            UserAccount account = SelectedAccount;
            if (account != null && MessageBox.Show(this, "Delete the account " + account.Username + " from RalteVia?", "RalteVia",
                MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
            {
                UserSettings.Settings.AccountDictionary.Remove(account.Username.ToLowerInvariant());
                PopulateAccounts(null);
            }
        }

        private void checkedListBoxCandidates_ItemCheck(object sender, ItemCheckEventArgs e)
        {
            ((RemoveCandidate)checkedListBoxCandidates.Items[e.Index]).UserAuthorized = e.NewValue == CheckState.Checked;
            BeginInvoke(new MethodInvoker(this.RefreshSelectedAccount));
        }

        /// <summary>
        /// Puts the selected account back in its place so the list shows its new text.
        /// </summary>
        private void RefreshSelectedAccount()
        {
            listBoxAccounts.Items[listBoxAccounts.SelectedIndex] = SelectedAccount;
        }

        private void checkBoxEnableKlout_CheckedChanged(object sender, EventArgs e)
        {
            UserSettings.Settings.EnableKlout = checkBoxEnableKlout.Checked;
        }

        private void buttonTest_Click(object sender, EventArgs e)
        {
            using (VerboseRunDialog dlg = new VerboseRunDialog(true))
            {
                dlg.ShowDialog(this);
            }
            PopulateAccounts(SelectedAccount);
        }

        private void buttonOK_Click(object sender, EventArgs e)
        {
            UserSettings.Settings.Save();
            DialogResult = DialogResult.OK;
            Close();
        }

        private void buttonCancel_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            Close();
        }

        private void FollowerSettings_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (DialogResult != DialogResult.OK)
            {
                UserSettings.Settings.Load();
            }
        }
    }
}
