/*
 * A fixed-size dialog that shows an exception's full ToString text, stack trace included,
 * read-only under a fixed message; Enter and Esc both close it through OK.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace RalteVia
{
    /// <summary>
    /// Tells the user that RalteVia failed and will close, with the error's details.
    /// </summary>
    public class UnhandledExceptionDialog : Form
    {
        private Label labelMessage;
        private TextBox textBoxDetails;
        private Button buttonOK;

        public UnhandledExceptionDialog(Exception exception)
        {
            InitializeComponent();
            // A null exception shows a plain note instead.
            textBoxDetails.Text = exception == null ? "Unknown error" : exception.ToString();
        }

        private void InitializeComponent()
        {
            this.labelMessage = new Label();
            this.textBoxDetails = new TextBox();
            this.buttonOK = new Button();
            this.SuspendLayout();
            this.labelMessage.Location = new Point(12, 9);
            this.labelMessage.Size = new Size(460, 32);
            this.labelMessage.Text = "RalteVia has met an error it can't recover from and will close. The details are below.";
            this.textBoxDetails.Location = new Point(12, 44);
            this.textBoxDetails.Multiline = true;
            this.textBoxDetails.Name = "textBoxDetails";
            this.textBoxDetails.ReadOnly = true;
            this.textBoxDetails.ScrollBars = ScrollBars.Both;
            this.textBoxDetails.Size = new Size(460, 200);
            this.buttonOK.DialogResult = DialogResult.OK;
            this.buttonOK.Location = new Point(397, 254);
            this.buttonOK.Size = new Size(75, 23);
            this.buttonOK.Text = "OK";
            this.AcceptButton = this.buttonOK;
            this.CancelButton = this.buttonOK;
            this.ClientSize = new Size(484, 289);
            this.Controls.Add(this.labelMessage);
            this.Controls.Add(this.textBoxDetails);
            this.Controls.Add(this.buttonOK);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "UnhandledExceptionDialog";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "RalteVia - Error";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
