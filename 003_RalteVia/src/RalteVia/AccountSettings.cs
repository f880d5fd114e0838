/*
 * Edits one account's automatic follow and remove rules in a dialog. The constructor takes the
 * account, Load copies its values into the controls, and every change runs UpdateState to
 * recompute which controls are enabled. Nothing is written back to the account's fields or
 * exception lists until OK is clicked, except the Lists collection, which sign-in and Refresh
 * extend right away. OK ends with DialogResult.OK and Cancel with DialogResult.Cancel, so callers
 * check the result before using the edited UserAccount.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Renterix.Utils;
using Renterix.Utils.Twitter;

namespace RalteVia
{
    public partial class AccountSettings : Form
    {
        /// <summary>
        /// The account is stored before InitializeComponent, so it is already set when any handler
        /// runs. When the score feature is off, its six controls are only hidden. Load still fills
        /// them and OK still saves them, so the stored score settings keep their values.
        /// </summary>
        public AccountSettings(UserAccount userAccount)
        {
            _userAccount = userAccount;
            InitializeComponent();

            if (!UserSettings.Settings.EnableKlout)
            {
                checkBoxUseFollowKlout.Visible = false;
                numericUpDownKloutFollowThreshold.Visible = false;
                checkBoxUseRemoveKlout.Visible = false;
                numericUpDownKloutRemoveThreshold.Visible = false;
                pictureBoxKloutFollow.Visible = false;
                pictureBoxKloutRemove.Visible = false;
            }
        }

        private UserAccount _userAccount;
        public UserAccount UserAccount { get { return _userAccount; } }

        /// <summary>
        /// Rebuilds the enabled state of every rule control from the current checkboxes, list
        /// selections and account, so each handler only has to call it after a change. Each
        /// threshold box is enabled only when both its group's main checkbox and its own score
        /// checkbox are checked.
        /// </summary>
        private void UpdateState()
        {
            if (checkBoxAutoFollow.Checked)
            {
                buttonAddFollowException.Enabled = true;
                if (listBoxFollowExceptions.SelectedItem == null)
                {
                    buttonRemoveFollowException.Enabled = false;
                }
                else
                {
                    buttonRemoveFollowException.Enabled = true;
                }
                listBoxFollowExceptions.Enabled = true;
                labelFollowExcept.Enabled = true;
                numericUpDownFollowLimit.Enabled = true;
                labelFollowLimit.Enabled = true;
                checkBoxUseFollowKlout.Enabled = true;
                numericUpDownKloutFollowThreshold.Enabled = checkBoxUseFollowKlout.Checked;
            }
            else
            {
                buttonAddFollowException.Enabled = false;
                buttonRemoveFollowException.Enabled = false;
                listBoxFollowExceptions.Enabled = false;
                labelFollowExcept.Enabled = false;
                numericUpDownFollowLimit.Enabled = false;
                labelFollowLimit.Enabled = false;
                checkBoxUseFollowKlout.Enabled = false;
                numericUpDownKloutFollowThreshold.Enabled = false;
            }

            if (checkBoxAutoRemove.Checked)
            {
                numericUpDownAfter.Enabled = true;
                buttonAddRemoveException.Enabled = true;
                if (listBoxRemoveExceptions.SelectedItem == null)
                {
                    buttonRemoveRemoveException.Enabled = false;
                }
                else
                {
                    buttonRemoveRemoveException.Enabled = true;
                }
                listBoxRemoveExceptions.Enabled = true;
                labelRemoveExcept.Enabled = true;
                labelAfter.Enabled = true;
                labelDays.Enabled = true;
                numericUpDownRemoveLimit.Enabled = true;
                labelRemoveLimit.Enabled = true;
                checkBoxUseRemoveKlout.Enabled = true;
                numericUpDownKloutRemoveThreshold.Enabled = checkBoxUseRemoveKlout.Checked;
            }
            else
            {
                numericUpDownAfter.Enabled = false;
                buttonAddRemoveException.Enabled = false;
                buttonRemoveRemoveException.Enabled = false;
                listBoxRemoveExceptions.Enabled = false;
                labelRemoveExcept.Enabled = false;
                labelAfter.Enabled = false;
                labelDays.Enabled = false;
                numericUpDownRemoveLimit.Enabled = false;
                labelRemoveLimit.Enabled = false;
                checkBoxUseRemoveKlout.Enabled = false;
                numericUpDownKloutRemoveThreshold.Enabled = false;
            }

            // With no username the account is not yet linked, so Refresh and the lists box are
            // disabled. Fetching lists needs a username.
            if (!string.IsNullOrEmpty(_userAccount.Username))
            {
                this.Text = string.Format("{0} - RalteVia", _userAccount.Username);
                labelCurrentHandle.Text = _userAccount.Username;
                buttonRefreshRemoveExceptionLists.Enabled = true;
                checkedListBoxLists.Enabled = true;
            }
            else
            {
                this.Text = "RalteVia";
                labelCurrentHandle.Text = "<<< Click Sign in with Twitter to link account";
                buttonRefreshRemoveExceptionLists.Enabled = false;
                checkedListBoxLists.Enabled = false;
            }

            // OK needs a username plus both access token values, so settings cannot be saved for an
            // account that was never signed in.
            buttonOK.Enabled = !string.IsNullOrEmpty(_userAccount.Username)
                && !string.IsNullOrEmpty(_userAccount.AccessToken)
                && !string.IsNullOrEmpty(_userAccount.AccessTokenSecret);
        }

        /// <summary>
        /// Setting the checkboxes here fires their CheckedChanged handlers before the lists are
        /// filled, so the final UpdateState call is what leaves the form consistent.
        /// NumericUpDown.Value throws ArgumentOutOfRangeException outside Minimum..Maximum, so a
        /// stored value out of range stops Load. For example, RemoveAfterDays of 45 is above the
        /// maximum of 30, and FollowLimit of 0 is below the minimum of 1.
        /// </summary>
        private void AccountSettings_Load(object sender, EventArgs e)
        {
            checkBoxAutoFollow.Checked = _userAccount.AutoFollow;
            checkBoxAutoRemove.Checked = _userAccount.AutoRemove;
            numericUpDownAfter.Value = _userAccount.RemoveAfterDays;
            numericUpDownFollowLimit.Value = _userAccount.FollowLimit;
            numericUpDownRemoveLimit.Value = _userAccount.RemoveLimit;
            checkBoxUseFollowKlout.Checked = _userAccount.UseKloutForFollow;
            checkBoxUseRemoveKlout.Checked = _userAccount.UseKloutForRemove;
            numericUpDownKloutFollowThreshold.Value = (decimal)_userAccount.KloutFollowThreshold;
            numericUpDownKloutRemoveThreshold.Value = (decimal)_userAccount.KloutRemoveThreshold;

            // BeginUpdate/EndUpdate hold off redrawing while many names are added one at a time.
            listBoxFollowExceptions.BeginUpdate();
            foreach (AccountInfo a in _userAccount.AutoFollowExceptions)
            {
                listBoxFollowExceptions.Items.Add(a.Username);
            }
            listBoxFollowExceptions.EndUpdate();

            listBoxRemoveExceptions.BeginUpdate();
            foreach (AccountInfo a in _userAccount.AutoRemoveExceptions)
            {
                listBoxRemoveExceptions.Items.Add(a.Username);
            }
            listBoxRemoveExceptions.EndUpdate();

            // Fills the lists box from the account before UpdateState runs, so the box is already
            // filled when it is enabled or disabled.
            PopulateRemoveExceptionLists();

            UpdateState();
        }

        private void buttonRemoveFollowException_Click(object sender, EventArgs e)
        {
            if (listBoxFollowExceptions.SelectedItem != null)
            {
                // Removing the item changes the selection, and the following UpdateState disables
                // Remove again when nothing is left selected.
                listBoxFollowExceptions.Items.Remove(listBoxFollowExceptions.SelectedItem);
                UpdateState();
            }
        }

        /// <summary>
        /// Adds the names entered in the EnterAccounts dialog, skipping any that match an existing
        /// entry with case ignored. New names join Items as they are added, so repeats within one
        /// batch are skipped too. For example, "Bob" and "bob" give a single entry.
        /// </summary>
        private void buttonAddFollowException_Click(object sender, EventArgs e)
        {
            using (EnterAccounts form = new EnterAccounts())
            {
                if (form.ShowDialog(this) == DialogResult.OK)
                {
                    listBoxFollowExceptions.BeginUpdate();
                    foreach (string account in form.Accounts)
                    {
                        bool exists = false;
                        foreach (string existing in listBoxFollowExceptions.Items)
                        {
                            // string.Compare with ignoreCase true returns 0 for names that differ
                            // only in letter case.
                            if (0 == string.Compare(account, existing, true))
                            {
                                exists = true;
                                break;
                            }
                        }
                        if (!exists)
                        {
                            listBoxFollowExceptions.Items.Add(account);
                        }
                    }
                    listBoxFollowExceptions.EndUpdate();
                    UpdateState();
                }
            }
        }

        /// <summary>
        /// Same add and skip-duplicates logic as for follow exceptions, but it works on the
        /// remove-exception list.
        /// </summary>
        private void buttonAddRemoveException_Click(object sender, EventArgs e)
        {
            using (EnterAccounts form = new EnterAccounts())
            {
                if (form.ShowDialog(this) == DialogResult.OK)
                {
                    listBoxRemoveExceptions.BeginUpdate();
                    foreach (string account in form.Accounts)
                    {
                        bool exists = false;
                        foreach (string existing in listBoxRemoveExceptions.Items)
                        {
                            if (0 == string.Compare(account, existing, true))
                            {
                                exists = true;
                                break;
                            }
                        }
                        if (!exists)
                        {
                            listBoxRemoveExceptions.Items.Add(account);
                        }
                    }
                    listBoxRemoveExceptions.EndUpdate();
                    UpdateState();
                }
            }
        }

        private void buttonRemoveRemoveException_Click(object sender, EventArgs e)
        {
            if (listBoxRemoveExceptions.SelectedItem != null)
            {
                listBoxRemoveExceptions.Items.Remove(listBoxRemoveExceptions.SelectedItem);
                UpdateState();
            }
        }

        private void checkBoxAutoFollow_CheckedChanged(object sender, EventArgs e)
        {
            UpdateState();
        }

        private void checkBoxAutoRemove_CheckedChanged(object sender, EventArgs e)
        {
            UpdateState();
        }

        private void listBoxFollowExceptions_SelectedIndexChanged(object sender, EventArgs e)
        {
            UpdateState();
        }

        private void listBoxRemoveExceptions_SelectedIndexChanged(object sender, EventArgs e)
        {
            UpdateState();
        }

        private void textBoxPassword_TextChanged(object sender, EventArgs e)
        {
            UpdateState();
        }

        /// <summary>
        /// Copies every control back into the account. The limits have no decimal places, so the
        /// int casts keep whole numbers. The thresholds keep two decimals when converted to double.
        /// </summary>
        private void buttonOK_Click(object sender, EventArgs e)
        {
            _userAccount.AutoFollow = checkBoxAutoFollow.Checked;
            _userAccount.AutoRemove = checkBoxAutoRemove.Checked;
            _userAccount.RemoveAfterDays = (int)numericUpDownAfter.Value;
            _userAccount.FollowLimit = (int)numericUpDownFollowLimit.Value;
            _userAccount.RemoveLimit = (int)numericUpDownRemoveLimit.Value;
            _userAccount.UseKloutForFollow = checkBoxUseFollowKlout.Checked;
            _userAccount.UseKloutForRemove = checkBoxUseRemoveKlout.Checked;
            _userAccount.KloutFollowThreshold = (double)numericUpDownKloutFollowThreshold.Value;
            _userAccount.KloutRemoveThreshold = (double)numericUpDownKloutRemoveThreshold.Value;
            // Both exception collections are cleared and rebuilt from the list boxes, so names
            // removed in the dialog are dropped. Each entry is recreated with only its username.
            _userAccount.AutoFollowExceptions.Clear();
            foreach (string exception in listBoxFollowExceptions.Items)
            {
                _userAccount.AutoFollowExceptions.Add(new AccountInfo(exception, null));
            }
            _userAccount.AutoRemoveExceptions.Clear();
            foreach (string exception in listBoxRemoveExceptions.Items)
            {
                _userAccount.AutoRemoveExceptions.Add(new AccountInfo(exception, null));
            }
            // The box is sorted, so its indices need not match the order of UserAccount.Lists.
            // Each item is cast back to its ListInfo, which is the same object held in the
            // account's Lists. Setting the flag on it updates the account directly.
            for (int i = 0; i < checkedListBoxLists.Items.Count; i++)
            {
                ListInfo list = checkedListBoxLists.Items[i] as ListInfo;
                list.ListIsRemoveException = checkedListBoxLists.CheckedIndices.Contains(i);
            }

            DialogResult = DialogResult.OK;
            Close();
        }

        /// <summary>
        /// Setting DialogResult before Close lets the caller tell a cancel from OK. Lists already
        /// merged into the account by sign-in or Refresh stay merged.
        /// </summary>
        private void buttonCancel_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            Close();
        }

        /// <summary>
        /// UpdateState runs however the sign-in dialog closed, so the title, handle label and OK
        /// button follow any change it made to the account. Lists it returns are merged only when
        /// it supplied some.
        /// </summary>
        private void pictureBoxTwitter_Click(object sender, EventArgs e)
        {
            using (TwitterAuth dlg = new TwitterAuth(_userAccount))
            {
                dlg.ShowDialog(this);
                UpdateState();
                if (dlg.Lists != null)
                {
                    UpdateAccountListsFromTwitterLists(dlg.Lists);
                }
            }
        }

        /// <summary>
        /// Rebuilds the box from the account's Lists, checking each entry by its stored
        /// ListIsRemoveException flag. That flag is written only in OK, so any check changes made
        /// before a rebuild are replaced by the stored flags.
        /// </summary>
        private void PopulateRemoveExceptionLists()
        {
            checkedListBoxLists.BeginUpdate();
            checkedListBoxLists.Items.Clear();
            foreach (ListInfo info in UserAccount.Lists)
            {
                checkedListBoxLists.Items.Add(info, info.ListIsRemoveException);
            }
            checkedListBoxLists.EndUpdate();
        }

        /// <summary>
        /// Fetches the user's lists with the account's stored tokens and merges them. Any exception
        /// becomes a warning message instead of leaving the form, and the finally block always
        /// restores the cursor.
        /// </summary>
        private void buttonRefreshRemoveExceptionLists_Click(object sender, EventArgs e)
        {
            try
            {
                this.Cursor = Cursors.WaitCursor;
                TwitterClient client = new TwitterClient(UserSettings.Settings.UserAgent, "YOUR_CONSUMER_KEY", "YOUR_CONSUMER_SECRET", _userAccount.AccessToken, _userAccount.AccessTokenSecret);
                List<TwitterList> lists = client.Lists(_userAccount.Username);
                UpdateAccountListsFromTwitterLists(lists);
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, "The lists could not be refreshed: " + ex.Message, "RalteVia", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            finally
            {
                this.Cursor = Cursors.Default;
            }
        }
        /// <summary>
        /// Matches lists by id. Lists not yet on the account are added unchecked, and known lists
        /// keep their remove-exception flag. Lists missing from the fetched set are not removed.
        /// For example, stored ids {1, 2} and fetched ids {2, 3} leave {1, 2, 3} with 3 unchecked.
        /// </summary>
        private void UpdateAccountListsFromTwitterLists(List<TwitterList> twitterLists)
        {
            foreach (TwitterList list in twitterLists)
            {
                bool found = false;
                foreach (ListInfo l in UserAccount.Lists)
                {
                    if (l.ListId == list.Id)
                    {
                        found = true;
                        break;
                    }
                }
                if (!found)
                {
                    UserAccount.Lists.Add(new ListInfo(list.Name, list.Id, false));
                }
            }
            PopulateRemoveExceptionLists();
        }

        private void checkBoxUseFollowKlout_CheckedChanged(object sender, EventArgs e)
        {
            UpdateState();
        }

        private void checkBoxUseRemoveKlout_CheckedChanged(object sender, EventArgs e)
        {
            UpdateState();
        }

        /// <summary>
        /// Both score icons open the same page in the default browser and change no settings.
        /// </summary>
        private void pictureBoxKloutFollow_Click(object sender, EventArgs e)
        {
            Renterix.Utils.DefaultBrowser.OpenUrl("http://klout.com/");
        }

        private void pictureBoxKloutRemove_Click(object sender, EventArgs e)
        {
            Renterix.Utils.DefaultBrowser.OpenUrl("http://klout.com/");
        }
    }
}
