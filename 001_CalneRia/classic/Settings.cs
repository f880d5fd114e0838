/*
 * Builds a fixed dialog in code: a zip list, two buttons that act on the selected entry, and five
 * entry fields with an Add button. Each handler edits the UserSettings object in place and then
 * calls RefreshZips, which redraws the list from settings.Zips. The list holds the ZipCode objects
 * themselves, so a selection maps straight back to an entry in settings.Zips. CurrentZip holds a
 * zip number, and 0 means that none is chosen.
 */
namespace CalneRia
{
	using System;
	using System.Drawing;
	using System.Windows.Forms;

	/// <summary>
	/// Edits the zip code list and picks the current zip. Changes go straight into the settings;
	/// the caller saves them on OK and reloads them on Cancel.
	/// </summary>
	public class Settings : System.Windows.Forms.Form
	{
		/// <summary>
		/// This is the object the caller passed in, so every edit made here is visible to the
		/// caller at once.
		/// </summary>
		private UserSettings settings;
		private ListBox lstZips;
		private TextBox txtZip;
		private TextBox txtCity;
		private TextBox txtState;
		private TextBox txtLatitude;
		private TextBox txtLongitude;

		public Settings(ref UserSettings settings)
		{
			this.settings = settings;
			InitializeComponent();
			RefreshZips();
		}

		private void InitializeComponent()
		{
			this.lstZips = new ListBox();
			this.lstZips.Location = new Point(12, 12);
			this.lstZips.Name = "lstZips";
			this.lstZips.Size = new Size(220, 160);
			this.Controls.Add(this.lstZips);
			Button btnCurrent = AddButton("Use &Selected", 240, 12, new EventHandler(this.btnCurrent_Click));
			AddButton("&Remove", 240, 42, new EventHandler(this.btnRemove_Click));
			this.txtZip = AddField("Zip:", 185);
			this.txtCity = AddField("City:", 211);
			this.txtState = AddField("State:", 237);
			this.txtLatitude = AddField("Latitude:", 263);
			this.txtLongitude = AddField("Longitude:", 289);
			AddButton("&Add", 240, 185, new EventHandler(this.btnAdd_Click));
			Button btnOK = AddButton("OK", 159, 325, null);
			btnOK.DialogResult = DialogResult.OK;
			Button btnCancel = AddButton("Cancel", 240, 325, null);
			btnCancel.DialogResult = DialogResult.Cancel;
			btnCurrent.Width = 90;
			this.AcceptButton = btnOK;
			this.CancelButton = btnCancel;
			this.ClientSize = new Size(342, 360);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.StartPosition = FormStartPosition.CenterScreen;
			this.Text = "CalneRia Settings";
		}

		/// <summary>
		/// A null handler adds no Click handler; OK and Cancel use this, since they close the form
		/// through DialogResult alone.
		/// </summary>
		private Button AddButton(string text, int x, int y, EventHandler click)
		{
			Button button = new Button();
			button.Location = new Point(x, y);
			button.Text = text;
			if (click != null)
			{
				button.Click += click;
			}
			this.Controls.Add(button);
			return button;
		}

		/// <summary>
		/// The caption sits 3 pixels below the top of its box, so y 185 puts the caption at 188 and
		/// the box at 185.
		/// </summary>
		private TextBox AddField(string label, int y)
		{
			Label caption = new Label();
			caption.Location = new Point(12, y + 3);
			caption.Size = new Size(70, 20);
			caption.Text = label;
			TextBox box = new TextBox();
			box.Location = new Point(86, y);
			box.Size = new Size(146, 20);
			this.Controls.Add(caption);
			this.Controls.Add(box);
			return box;
		}

		/// <summary>
		/// Lists the zips with the current one marked and selected
		/// </summary>
		private void RefreshZips()
		{
			lstZips.Items.Clear();
			foreach (ZipCode zip in settings.Zips)
			{
				lstZips.Items.Add(zip);
				// Only an entry whose zip equals CurrentZip gets selected; when CurrentZip is 0 no
				// positive zip matches, and nothing is selected.
				if (zip.Zip == settings.CurrentZip)
				{
					lstZips.SelectedItem = zip;
				}
			}
		}

		private void btnCurrent_Click(object sender, EventArgs e)
		{
			ZipCode zip = lstZips.SelectedItem as ZipCode;
			if (zip != null)
			{
				settings.CurrentZip = zip.Zip;
			}
		}

		private void btnRemove_Click(object sender, EventArgs e)
		{
			ZipCode zip = lstZips.SelectedItem as ZipCode;
			if (zip != null)
			{
				settings.Zips.Remove(zip);
				if (settings.CurrentZip == zip.Zip)
				{
					// The current zip falls back to the first zip left in the list, or to 0 when
					// the list is now empty.
					settings.CurrentZip = settings.Zips.Count > 0 ? ((ZipCode)settings.Zips[0]).Zip : 0;
				}
				RefreshZips();
			}
		}

		/// <summary>
		/// Adds the zip typed; the first zip added becomes the current one
		/// </summary>
		private void btnAdd_Click(object sender, EventArgs e)
		{
			int zip;
			double latitude, longitude;
			string text = txtZip.Text.Trim();
			// Rejects input that is empty, longer than five characters, not numeric, or zero or
			// below. For example, "02134" parses to 2134, and ZipCode.ToString pads it back to
			// 02134.
			if (text.Length == 0 || text.Length > 5 || !int.TryParse(text, out zip) || zip <= 0)
			{
				MessageBox.Show(this, "Enter a zip code of up to five digits.", "CalneRia Settings", MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return;
			}
			if (!double.TryParse(txtLatitude.Text, out latitude) || latitude < -90 || latitude > 90 ||
				!double.TryParse(txtLongitude.Text, out longitude) || longitude < -180 || longitude > 180)
			{
				MessageBox.Show(this, "Enter the latitude (-90 to 90) and longitude (-180 to 180) of the zip code.", "CalneRia Settings", MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return;
			}
			// A zip already in the list is replaced rather than added twice. The break is needed
			// because removing from the ArrayList inside its foreach would throw on the next step.
			foreach (ZipCode existing in settings.Zips)
			{
				if (existing.Zip == zip)
				{
					settings.Zips.Remove(existing);
					break;
				}
			}
			settings.Zips.Add(new ZipCode(zip, txtCity.Text.Trim(), txtState.Text.Trim(), latitude, longitude));
			// Because 0 means no current zip, the new zip becomes current only when none is chosen
			// yet.
			if (settings.CurrentZip == 0)
			{
				settings.CurrentZip = zip;
			}
			txtZip.Text = txtCity.Text = txtState.Text = txtLatitude.Text = txtLongitude.Text = "";
			RefreshZips();
		}
	}
}
