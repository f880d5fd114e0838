namespace CalneRia
{
	using System.Drawing;
	using System.Windows.Forms;

	/// <summary>
	/// A fixed message with OK, or OK and Cancel
	/// </summary>
	public class MessageDialog : System.Windows.Forms.Form
	{
		protected MessageDialog(string title, string message, bool withCancel)
		{
			Label label = new Label();
			label.Location = new Point(12, 12);
			label.Size = new Size(336, 80);
			label.Text = message;
			Button ok = new Button();
			ok.DialogResult = DialogResult.OK;
			ok.Location = new Point(withCancel ? 192 : 273, 100);
			ok.Text = "OK";
			Controls.Add(label);
			Controls.Add(ok);
			AcceptButton = ok;
			CancelButton = ok;
			if (withCancel)
			{
				Button cancel = new Button();
				cancel.DialogResult = DialogResult.Cancel;
				cancel.Location = new Point(273, 100);
				cancel.Text = "Cancel";
				Controls.Add(cancel);
				CancelButton = cancel;
			}
			ClientSize = new Size(360, 135);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			StartPosition = FormStartPosition.CenterScreen;
			Text = title;
		}
	}

	/// <summary>
	/// Shown on the first run, before the settings
	/// </summary>
	public class Welcome : MessageDialog
	{
		public Welcome()
			: base("Welcome to CalneRia", "Welcome to CalneRia, the National Weather Service forecast in your system tray.\r\n\r\nAdd the zip codes you want forecasts for in the settings that open next.", false)
		{
		}
	}

	/// <summary>
	/// Shown when the trial is over, before the registration
	/// </summary>
	public class PreRegister : MessageDialog
	{
		public PreRegister()
			: base("CalneRia Trial Expired", "Your 7 day trial of CalneRia is over.\r\n\r\nPlease register CalneRia to keep using it.", false)
		{
		}
	}

	/// <summary>
	/// Offers a newer version; OK asks for its page
	/// </summary>
	public class Upgrade : MessageDialog
	{
		public Upgrade()
			: base("CalneRia Upgrade", "A new version of CalneRia is available.\r\n\r\nPress OK to open its download page.", true)
		{
		}
	}
}
