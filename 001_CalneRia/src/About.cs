namespace CalneRia
{
	using System;
	using System.Drawing;
	using System.Windows.Forms;


	/// <summary>
	/// The "About" form
	/// </summary>
	public class About : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.LinkLabel lnkURL;
		private System.Windows.Forms.Label lblVersion;
		private System.Windows.Forms.Label lblCopyright;
		private System.Windows.Forms.Label lblRegistration;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.PictureBox pictureBox2;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.LinkLabel linkLabel1;
		private System.Windows.Forms.PictureBox pictureBox1;
		private System.ComponentModel.Container components = null;


		/// <summary>
		/// Constructor
		/// </summary>
		public About(ref UserSettings settings)
		{
			// This must run first, because it creates the labels that are written below.
			InitializeComponent();

		  try
		  {
        System.Diagnostics.FileVersionInfo ourFileVersion;
        // The version is read from the running executable, so the text follows whatever product
        // version is stamped into it.
        ourFileVersion = System.Diagnostics.FileVersionInfo.GetVersionInfo(Application.ExecutablePath);
        // Minor is padded to two digits and build to four, so product version 2.3.45 shows as
        // "CalneRia Version 2.03.0045".
        string version = "CalneRia Version ";
        version += ourFileVersion.ProductMajorPart.ToString() + ".";
        version += ourFileVersion.ProductMinorPart.ToString("00") + ".";
        version += ourFileVersion.ProductBuildPart.ToString("0000");
        this.lblVersion.Text = version;
        this.lblCopyright.Text = ourFileVersion.LegalCopyright;

        if (settings.IsUserRegistered())
        {
          this.lblRegistration.Text = "Registered to " + settings.UserEmail;
        } else {
          this.lblRegistration.Text = "UNREGISTERED USER";
        } // if registered

      } catch {
        // All three labels are reset here, so a failure partway through leaves no mix of
        // placeholder and real text.
        this.lblVersion.Text = "CalneRia";
        this.lblCopyright.Text = "(c)copyright Renterix Software";
        this.lblRegistration.Text = "";
      }
		}

    /// <summary>
    /// Dispose unused resources
    /// </summary>
    protected override void Dispose( bool disposing )
    {
      if( disposing )
      {
        if (components != null) 
        {
          components.Dispose();
        }
      }
      base.Dispose( disposing );
    }
    #region Windows Form Designer generated code
    /// <summary>
    /// Initialize/instantiate visual elements and their properties
    /// </summary>
    private void InitializeComponent()
    {
      System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(About));
      this.btnOK = new System.Windows.Forms.Button();
      this.lblVersion = new System.Windows.Forms.Label();
      this.lblCopyright = new System.Windows.Forms.Label();
      this.lblRegistration = new System.Windows.Forms.Label();
      this.lnkURL = new System.Windows.Forms.LinkLabel();
      this.groupBox1 = new System.Windows.Forms.GroupBox();
      this.pictureBox2 = new System.Windows.Forms.PictureBox();
      this.label1 = new System.Windows.Forms.Label();
      this.linkLabel1 = new System.Windows.Forms.LinkLabel();
      this.pictureBox1 = new System.Windows.Forms.PictureBox();
      this.SuspendLayout();
      // 
      // btnOK
      // 
      this.btnOK.DialogResult = System.Windows.Forms.DialogResult.Cancel;
      this.btnOK.FlatStyle = System.Windows.Forms.FlatStyle.System;
      this.btnOK.Location = new System.Drawing.Point(168, 192);
      this.btnOK.Name = "btnOK";
      this.btnOK.TabIndex = 7;
      this.btnOK.Text = "OK";
      this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
      // 
      // lblVersion
      // 
      this.lblVersion.Location = new System.Drawing.Point(120, 8);
      this.lblVersion.Name = "lblVersion";
      this.lblVersion.Size = new System.Drawing.Size(288, 24);
      this.lblVersion.TabIndex = 0;
      this.lblVersion.Text = "CalneRia Version 9.99.9999";
      this.lblVersion.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
      // 
      // lblCopyright
      // 
      this.lblCopyright.Location = new System.Drawing.Point(120, 32);
      this.lblCopyright.Name = "lblCopyright";
      this.lblCopyright.Size = new System.Drawing.Size(288, 24);
      this.lblCopyright.TabIndex = 1;
      this.lblCopyright.Text = "(c) Copyright 9999-9999 Renterix Software";
      this.lblCopyright.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
      // 
      // lblRegistration
      // 
      this.lblRegistration.Location = new System.Drawing.Point(120, 80);
      this.lblRegistration.Name = "lblRegistration";
      this.lblRegistration.Size = new System.Drawing.Size(288, 24);
      this.lblRegistration.TabIndex = 3;
      this.lblRegistration.Text = "Registered to really.long.address@bigdomain.co.co";
      this.lblRegistration.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
      // 
      // lnkURL
      // 
      this.lnkURL.Location = new System.Drawing.Point(120, 56);
      this.lnkURL.Name = "lnkURL";
      this.lnkURL.Size = new System.Drawing.Size(288, 24);
      this.lnkURL.TabIndex = 2;
      this.lnkURL.TabStop = true;
      this.lnkURL.Text = "http://www.renterix.example/";
      this.lnkURL.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
      this.lnkURL.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.lnkURL_LinkClicked);
      // 
      // groupBox1
      // 
      this.groupBox1.Location = new System.Drawing.Point(8, 112);
      this.groupBox1.Name = "groupBox1";
      this.groupBox1.Size = new System.Drawing.Size(384, 8);
      this.groupBox1.TabIndex = 4;
      this.groupBox1.TabStop = false;
      // 
      // pictureBox2
      // 
      this.pictureBox2.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox2.Image")));
      this.pictureBox2.Location = new System.Drawing.Point(20, 128);
      this.pictureBox2.Name = "pictureBox2";
      this.pictureBox2.Size = new System.Drawing.Size(88, 48);
      this.pictureBox2.TabIndex = 6;
      this.pictureBox2.TabStop = false;
      // 
      // label1
      // 
      this.label1.Location = new System.Drawing.Point(120, 128);
      this.label1.Name = "label1";
      this.label1.Size = new System.Drawing.Size(240, 23);
      this.label1.TabIndex = 5;
      this.label1.Text = "Data provided by the National Weather Service";
      this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
      // 
      // linkLabel1
      // 
      this.linkLabel1.Location = new System.Drawing.Point(120, 152);
      this.linkLabel1.Name = "linkLabel1";
      this.linkLabel1.TabIndex = 6;
      this.linkLabel1.TabStop = true;
      this.linkLabel1.Text = "http://weather.gov/";
      this.linkLabel1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
      this.linkLabel1.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabel1_LinkClicked);
      // 
      // pictureBox1
      // 
      this.pictureBox1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
      this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
      this.pictureBox1.Location = new System.Drawing.Point(8, 8);
      this.pictureBox1.Name = "pictureBox1";
      this.pictureBox1.Size = new System.Drawing.Size(100, 100);
      this.pictureBox1.TabIndex = 8;
      this.pictureBox1.TabStop = false;
      // 
      // About
      // 
      this.AcceptButton = this.btnOK;
      this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
      this.CancelButton = this.btnOK;
      this.ClientSize = new System.Drawing.Size(410, 224);
      this.Controls.Add(this.pictureBox1);
      this.Controls.Add(this.linkLabel1);
      this.Controls.Add(this.label1);
      this.Controls.Add(this.pictureBox2);
      this.Controls.Add(this.groupBox1);
      this.Controls.Add(this.lnkURL);
      this.Controls.Add(this.lblRegistration);
      this.Controls.Add(this.lblCopyright);
      this.Controls.Add(this.lblVersion);
      this.Controls.Add(this.btnOK);
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
      this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.Name = "About";
      this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
      this.Text = "About CalneRia";
      this.ResumeLayout(false);

    }
    #endregion

		/// <summary>
		/// btnOK is both AcceptButton and CancelButton and has DialogResult Cancel, so Enter and
		/// Escape also dismiss the dialog.
		/// </summary>
		private void btnOK_Click(object sender, System.EventArgs e)
		{
			Close();
		}

		private void lnkURL_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
			// This address is held separately from the link label's text, so changing one means
			// changing the other.
			Renterix.Utils.DefaultBrowser.OpenUrl("http://www.renterix.example/");
		}

		private void linkLabel1_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
			Renterix.Utils.DefaultBrowser.OpenUrl("http://weather.gov/");
		}
	}
}
