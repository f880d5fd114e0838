/*
 * Collects an e-mail address and a numeric key, and passes both, trimmed, to the shared
 * UserSettings object's RegisterUser. The OK button sets no DialogResult of its own, so the form
 * stays open after any failure and closes as OK only when registration succeeds.
 */
namespace CalneRia
{
	using System;
	using System.Drawing;
	using System.Windows.Forms;

	/// <summary>
	/// Registers CalneRia with an e-mail address and its key; OK closes only on success
	/// </summary>
	public class Register : System.Windows.Forms.Form
	{
		private UserSettings settings;
		private TextBox txtEmail;
		private TextBox txtKey;

		public Register(ref UserSettings settings)
		{
			this.settings = settings;
			InitializeComponent();
		}

		private void InitializeComponent()
		{
			Label lblEmail = new Label();
			Label lblKey = new Label();
			Button btnOK = new Button();
			Button btnCancel = new Button();
			this.txtEmail = new TextBox();
			this.txtKey = new TextBox();
			lblEmail.Location = new Point(12, 15);
			lblEmail.Size = new Size(80, 20);
			lblEmail.Text = "E-mail:";
			this.txtEmail.Location = new Point(96, 12);
			this.txtEmail.Name = "txtEmail";
			this.txtEmail.Size = new Size(220, 20);
			lblKey.Location = new Point(12, 45);
			lblKey.Size = new Size(80, 20);
			lblKey.Text = "Key:";
			this.txtKey.Location = new Point(96, 42);
			this.txtKey.Name = "txtKey";
			this.txtKey.Size = new Size(220, 20);
			btnOK.Location = new Point(160, 80);
			btnOK.Text = "OK";
			btnOK.Click += new EventHandler(this.btnOK_Click);
			btnCancel.DialogResult = DialogResult.Cancel;
			btnCancel.Location = new Point(241, 80);
			btnCancel.Text = "Cancel";
			this.AcceptButton = btnOK;
			this.CancelButton = btnCancel;
			this.ClientSize = new Size(330, 115);
			this.Controls.AddRange(new Control[] { lblEmail, this.txtEmail, lblKey, this.txtKey, btnOK, btnCancel });
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.StartPosition = FormStartPosition.CenterScreen;
			this.Text = "Register CalneRia";
		}

		private void btnOK_Click(object sender, EventArgs e)
		{
			int key;
			if (txtEmail.Text.Trim().Length == 0)
			{
				MessageBox.Show(this, "Enter the e-mail address you registered with.", "Register CalneRia", MessageBoxButtons.OK, MessageBoxIcon.Warning);
			}
			else if (!int.TryParse(txtKey.Text.Trim(), out key) || !settings.RegisterUser(txtEmail.Text.Trim(), key))
			{
				MessageBox.Show(this, "This key does not register CalneRia to that e-mail address.", "Register CalneRia", MessageBoxButtons.OK, MessageBoxIcon.Warning);
			}
			else
			{
				// Setting DialogResult closes the modal form and tells the caller that
				// registration succeeded.
				DialogResult = DialogResult.OK;
			}
		}
	}
}
