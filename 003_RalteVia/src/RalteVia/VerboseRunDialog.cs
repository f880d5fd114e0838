/*
 * A log window whose Load starts a BackgroundWorker; on the worker thread a FollowEngine is built
 * with the test flag and the worker itself, and run. Log lines raised on that thread go through
 * ReportProgress to ProgressChanged, which appends them on the UI thread. The one button cancels
 * while the worker is busy and closes afterwards. Closing the window while the worker is busy is
 * turned into a cancel request.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace RalteVia
{
    /// <summary>
    /// Runs the follow engine on a background worker, shows each log line as it arrives and stays
    /// open when the run is done, so the log can be read, until Close. Cancel asks the engine to
    /// stop; the settings are still saved.
    /// </summary>
    public class VerboseRunDialog : Form
    {
        private readonly bool _testMode;
        private BackgroundWorker _worker;
        private TextBox textBoxLog;
        private Button buttonCancel;

        public VerboseRunDialog()
            : this(false)
        {
        }

        /// <summary>
        /// In test mode every decision is logged but nothing is changed on Twitter.
        /// </summary>
        public VerboseRunDialog(bool testMode)
        {
            _testMode = testMode;
            InitializeComponent();
            if (testMode)
            {
                Text = "RalteVia - Test Mode";
            }
        }

        private void InitializeComponent()
        {
            this.textBoxLog = new TextBox();
            this.buttonCancel = new Button();
            this._worker = new BackgroundWorker();
            this.SuspendLayout();
            this.textBoxLog.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.textBoxLog.Location = new Point(12, 12);
            this.textBoxLog.Multiline = true;
            this.textBoxLog.Name = "textBoxLog";
            this.textBoxLog.ReadOnly = true;
            this.textBoxLog.ScrollBars = ScrollBars.Both;
            this.textBoxLog.Size = new Size(560, 300);
            this.textBoxLog.WordWrap = false;
            this.buttonCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.buttonCancel.Location = new Point(497, 322);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new Size(75, 23);
            this.buttonCancel.Text = "Cancel";
            this.buttonCancel.Click += new EventHandler(this.buttonCancel_Click);
            this._worker.WorkerReportsProgress = true;
            this._worker.WorkerSupportsCancellation = true;
            this._worker.DoWork += new DoWorkEventHandler(this._worker_DoWork);
            this._worker.ProgressChanged += new ProgressChangedEventHandler(this._worker_ProgressChanged);
            this._worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(this._worker_RunWorkerCompleted);
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new Size(584, 357);
            this.Controls.Add(this.textBoxLog);
            this.Controls.Add(this.buttonCancel);
            this.Name = "VerboseRunDialog";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "RalteVia";
            this.Load += new EventHandler(this.VerboseRunDialog_Load);
            this.FormClosing += new FormClosingEventHandler(this.VerboseRunDialog_FormClosing);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private void VerboseRunDialog_Load(object sender, EventArgs e)
        {
            _worker.RunWorkerAsync();
        }

        private void _worker_DoWork(object sender, DoWorkEventArgs e)
        {
            FollowEngine engine = new FollowEngine(_testMode, _worker);
            engine.LogLineAvailable += new LogLineAvailableEventHandler(engine_LogLineAvailable);
            e.Result = engine.RunEngine();
        }

        private void engine_LogLineAvailable(object sender, LogLineEventArgs e)
        {
            // The percentage is fixed at 0; the line travels as UserState, which ProgressChanged
            // casts back to string.
            _worker.ReportProgress(0, e.LogLine);
        }

        private void _worker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            textBoxLog.AppendText((string)e.UserState + Environment.NewLine);
        }

        private void _worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // An error that stopped the engine is shown before the window closes, as the dialog says.
            if (e.Error != null)
            {
                using (UnhandledExceptionDialog dialog = new UnhandledExceptionDialog(e.Error))
                {
                    dialog.ShowDialog(this);
                }
                // IsBusy is already false inside RunWorkerCompleted, so this Close gets through
                // FormClosing.
                Close();
                return;
            }

            // Re-enables the button that a cancel request disabled and turns it into a close
            // button, leaving the log on screen.
            buttonCancel.Enabled = true;
            buttonCancel.Text = "Close";
        }

        private void buttonCancel_Click(object sender, EventArgs e)
        {
            if (_worker.IsBusy)
            {
                // Disabling stops repeated clicks while the request waits for the engine;
                // RunWorkerCompleted enables the button again.
                buttonCancel.Enabled = false;
                buttonCancel.Text = "Cancelling";
                _worker.CancelAsync();
            }
            else
            {
                Close();
            }
        }

        /// <summary>
        /// The window stays until the engine has stopped, so the settings are saved first.
        /// </summary>
        private void VerboseRunDialog_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (_worker.IsBusy)
            {
                e.Cancel = true;
                // Closing from the title bar during a run only asks for cancellation, and a second
                // close is needed once the run has ended.
                buttonCancel_Click(sender, e);
            }
        }
    }
}
