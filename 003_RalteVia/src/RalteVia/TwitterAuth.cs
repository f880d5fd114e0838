/*
 * A modal PIN sign-in dialog: when it is shown, and on each click of its button, it builds a new
 * TwitterClient, gets a request token and an authorize URL, and opens that URL in the default
 * browser. OK trades the typed PIN and the latest request token for an access token and screen
 * name. It writes them into the UserAccount passed in, fetches that user's lists into Lists and
 * closes with DialogResult.OK. _client and _requestToken carry the state between the two handlers,
 * so OK only goes through after an open has succeeded.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Net;
using System.Windows.Forms;
using Renterix.Utils;
using Renterix.Utils.Twitter;

namespace RalteVia
{
    /// <summary>
    /// PIN sign-in with Twitter: opens Twitter's authorize page in the browser, takes the PIN it
    /// shows, and sets the account's username and access token; then loads the account's lists.
    /// </summary>
    public class TwitterAuth : Form
    {
        private readonly UserAccount _userAccount;
        private TwitterClient _client;
        private string _requestToken;
        private Label labelInstructions;
        private Button buttonOpenBrowser;
        private Label labelPin;
        private TextBox textBoxPin;
        private Button buttonOK;
        private Button buttonCancel;

        public TwitterAuth(UserAccount userAccount)
        {
            _userAccount = userAccount;
            InitializeComponent();
        }

        /// <summary>
        /// The signed-in account's lists, or null when no sign-in took place.
        /// </summary>
        public List<TwitterList> Lists { get; private set; }

        private void InitializeComponent()
        {
            this.labelInstructions = new Label();
            this.buttonOpenBrowser = new Button();
            this.labelPin = new Label();
            this.textBoxPin = new TextBox();
            this.buttonOK = new Button();
            this.buttonCancel = new Button();
            this.SuspendLayout();
            this.labelInstructions.Location = new Point(12, 9);
            this.labelInstructions.Size = new Size(340, 44);
            this.labelInstructions.Text = "Sign in to Twitter in the browser page that opens and allow RalteVia; then enter the PIN Twitter shows.";
            this.buttonOpenBrowser.Location = new Point(12, 58);
            this.buttonOpenBrowser.Size = new Size(160, 23);
            this.buttonOpenBrowser.Text = "Open sign-in page again";
            this.buttonOpenBrowser.Click += new EventHandler(this.buttonOpenBrowser_Click);
            this.labelPin.Location = new Point(12, 94);
            this.labelPin.Size = new Size(40, 18);
            this.labelPin.Text = "PIN:";
            this.textBoxPin.Location = new Point(58, 91);
            this.textBoxPin.Name = "textBoxPin";
            this.textBoxPin.Size = new Size(120, 20);
            this.buttonOK.Location = new Point(196, 126);
            this.buttonOK.Size = new Size(75, 23);
            this.buttonOK.Text = "OK";
            this.buttonOK.Click += new EventHandler(this.buttonOK_Click);
            this.buttonCancel.DialogResult = DialogResult.Cancel;
            this.buttonCancel.Location = new Point(277, 126);
            this.buttonCancel.Size = new Size(75, 23);
            this.buttonCancel.Text = "Cancel";
            this.AcceptButton = this.buttonOK;
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new Size(364, 161);
            this.Controls.Add(this.labelInstructions);
            this.Controls.Add(this.buttonOpenBrowser);
            this.Controls.Add(this.labelPin);
            this.Controls.Add(this.textBoxPin);
            this.Controls.Add(this.buttonOK);
            this.Controls.Add(this.buttonCancel);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "TwitterAuth";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Sign in with Twitter";
            this.Shown += new EventHandler(this.buttonOpenBrowser_Click);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>
        /// Wired to both Shown and the button's Click. Each run replaces _client and _requestToken,
        /// so a PIN from an earlier sign-in page no longer pairs with the stored request token.
        /// </summary>
        private void buttonOpenBrowser_Click(object sender, EventArgs e)
        {
            try
            {
                Cursor = Cursors.WaitCursor;
                _client = new TwitterClient(UserSettings.Settings.UserAgent, "YOUR_CONSUMER_KEY", "YOUR_CONSUMER_SECRET");
                DefaultBrowser.OpenUrl(_client.GetOAuthAuthorizeUrl(out _requestToken));
            }
            catch (Exception ex)
            {
                // A failure while building the client or the URL is only reported; the dialog
                // stays open for another try.
                MessageBox.Show(this, "Could not reach Twitter: " + ex.Message, "RalteVia", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                Cursor = Cursors.Default;
            }
        }

        private void buttonOK_Click(object sender, EventArgs e)
        {
            string pin = textBoxPin.Text.Trim();
            // A null client or token means no open has succeeded yet, for example when Twitter
            // could not be reached, so the same prompt is shown instead of calling GetOAuthToken.
            if (pin.Length == 0 || _client == null || _requestToken == null)
            {
                MessageBox.Show(this, "Enter the PIN that Twitter shows after you allowed RalteVia.", "RalteVia", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            try
            {
                Cursor = Cursors.WaitCursor;
                string accessToken, accessTokenSecret, screenName;
                _client.GetOAuthToken(pin, _requestToken, out accessToken, out accessTokenSecret, out screenName);
                _userAccount.Username = screenName;
                _userAccount.AccessToken = accessToken;
                _userAccount.AccessTokenSecret = accessTokenSecret;
                Lists = _client.Lists(screenName);
                // Setting DialogResult on a modal form closes it; if any call above throws, the
                // dialog stays open and Lists keeps its earlier value.
                DialogResult = DialogResult.OK;
            }
            catch (WebException)
            {
                MessageBox.Show(this, "Twitter refused the PIN. Check it, or open the sign-in page again.", "RalteVia", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            catch (TwitterClientException ex)
            {
                MessageBox.Show(this, ex.Message, "RalteVia", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            finally
            {
                Cursor = Cursors.Default;
            }
        }
    }
}
