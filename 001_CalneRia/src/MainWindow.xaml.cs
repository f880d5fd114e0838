using System;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Renterix.Utils;
using Renterix.Utils.Xaml;
using CalneRia.Properties;
using H.NotifyIcon;
using H.NotifyIcon.Core;

namespace CalneRia
{
    /// <summary>
    /// Main User Interface
    /// </summary>
    public partial class MainWindow : Window
    {
        #region -- Members --

        /// <summary>
        /// The Forecast Engine
        /// </summary>
        private ForecastEngine _forecastEngine;
        private BackgroundWorker _worker;

        #endregion

        #region -- Constructor --

        /// <summary>
        /// Initializes a new instance of the <see cref="MainWindow"/> class.
        /// </summary>
        public MainWindow()
        {
            // Shared by every message box and the proxy dialog; set before InitializeComponent so
            // it exists before any handler can need it.
            MainWindow.MessageBoxIcon = new BitmapImage(new Uri(@"pack://application:,,,/weather.ico"));
            this.InitializeComponent();
            // The text boxes bind to the settings singleton, so edits write straight into
            // UserSettings. Zip updates on every keystroke; Latitude, Longitude, Description and
            // IgnoreAlerts update on focus loss, the TextBox default.
            this.DataContext = UserSettings.Settings;

            // create the engine and point the UI at it
            this._forecastEngine = new ForecastEngine(this.Dispatcher);
            this._forecastEngine.IconAvailable += new EventHandler<IconAvailableEventArgs>(this._forecastEngine_IconAvailable);
            this._forecastEngine.ShowSettings += new EventHandler(this._forecastEngine_ShowSettings);
            this._forecastEngine.UpdateAvailable += new EventHandler<UpdateAvailableEventArgs>(this._forecastEngine_UpdateAvailable);

            // if another instance recieves command line params we'll just restore this UI
            (Application.Current as App).OtherInstanceSignal += new EventHandler(this.app_OtherInstanceSignal);

            // get the initial icon
            this.taskbarIcon.Icon = new Icon(Application.GetResourceStream(new Uri(@"pack://application:,,,/weather.ico")).Stream);
            // The tray icon binds to the engine, not to the settings.
            this.taskbarIcon.DataContext = this._forecastEngine;

            // set up the zip lookup thread
            this._worker = new BackgroundWorker();
            this._worker.WorkerReportsProgress = false;
            this._worker.WorkerSupportsCancellation = false;
            this._worker.DoWork += new DoWorkEventHandler(this._worker_DoWork);
            this._worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(this._worker_RunWorkerCompleted);
        }
        #endregion

        public static ImageSource MessageBoxIcon { get; private set; }

        #region -- Private Methods --

        /// <summary>
        /// Delegate for when another instance attempts to startup
        /// </summary>
        /// <param name="sender">The sender object</param>
        /// <param name="e">No info</param>
        private void app_OtherInstanceSignal(object sender, EventArgs e)
        {
            this.RestoreWindow();
        }

        /// <summary>
        /// Delegate for when the engine wants to show the settings UI
        /// </summary>
        /// <param name="sender">unused</param>
        /// <param name="e">unused</param>
        private void _forecastEngine_ShowSettings(object sender, EventArgs e)
        {
            this.RestoreWindow();
        }

        /// <summary>
        /// Delegate for when the forecast engine changes the UI Icon
        /// </summary>
        /// <param name="sender">unused</param>
        /// <param name="e">Information about the event</param>
        private void _forecastEngine_IconAvailable(object sender, IconAvailableEventArgs e)
        {
            this.taskbarIcon.Icon = e.Icon;

            // One line per current warning in a single balloon; the icon itself is updated whether
            // or not there are warnings.
            if (e.Warnings)
            {
                StringBuilder warnings = new StringBuilder();
                foreach (ForecastWarning w in this._forecastEngine.CurrentWarnings)
                {
                    warnings.AppendLine(w.WarningText);
                }

                this.taskbarIcon.ShowNotification("Weather Alert", warnings.ToString(), NotificationIcon.Warning);
            }
        }

        /// <summary>
        /// Delegate for when the forecast engine finds a newer version: asks, then opens its page
        /// </summary>
        /// <param name="sender">unused</param>
        /// <param name="e">Where the update is</param>
        private void _forecastEngine_UpdateAvailable(object sender, UpdateAvailableEventArgs e)
        {
            if (RenterixMessageBox.Show(
                    MainWindow.MessageBoxIcon,
                    this,
                    Properties.Resources.UpdateAvailable_MBMessage,
                    Properties.Resources.UpdateAvailable_MBTitle,
                    RenterixMessageBoxType.YesNo,
                    RenterixMessageBoxIcon.Question) == RenterixMessageBoxResult.Yes)
            {
                DefaultBrowser.OpenUrl(e.UpdateUrl);
            }
        }

        /// <summary>
        /// Restores the main window.
        /// </summary>
        private void RestoreWindow()
        {
            // Unhides the window hidden by Window_Closing and refreshes the boxes from the stored
            // settings.
            this.Visibility = Visibility.Visible;
            this.ShowInTaskbar = true;
            this.WindowState = WindowState.Normal;

            // Coordinates are shown to four decimals, so 47.60621 displays as 47.6062.
            this.textBoxLatitude.Text = UserSettings.Settings.Latitude.ToString("0.0000", CultureInfo.InvariantCulture);
            this.textBoxLongitude.Text = UserSettings.Settings.Longitude.ToString("0.0000", CultureInfo.InvariantCulture);
            this.textBoxDescription.Text = UserSettings.Settings.Description;
            this.textBoxZip.Text = UserSettings.Settings.Zip;
        }

        /// <summary>
        /// Called when any control executes the ShowWeatherSettings RoutedCommand
        /// </summary>
        /// <param name="sender">unused</param>
        /// <param name="e">unused</param>
        private void WeatherSettingsCommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            this.RestoreWindow();
        }

        /// <summary>
        /// Called when the user wants to view the settings window
        /// </summary>
        /// <param name="sender">unused</param>
        /// <param name="e">unused</param>
        private void MenuItemSettings_Click(object sender, RoutedEventArgs e)
        {
            this.RestoreWindow();
        }

        /// <summary>
        /// Called when the user asks to exit
        /// </summary>
        /// <param name="sender">unused</param>
        /// <param name="e">unused</param>
        private void MenuItemExit_Click(object sender, RoutedEventArgs e)
        {
            // Only the Exit menu sets this; the Close button and the window's own close only hide
            // it to the tray.
            this._userExit = true;
            this.Close();
        }

        /// <summary>
        /// Delegate for windows closing event
        /// </summary>
        /// <param name="sender">The UI that fired the event</param>
        /// <param name="e">Parameters for the cancelable event</param>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            if (this._userExit)
            {
                // release forecast engine
                if (this._forecastEngine != null)
                {
                    // Unhook before Dispose so no further engine events reach this window.
                    this._forecastEngine.IconAvailable -= new EventHandler<IconAvailableEventArgs>(this._forecastEngine_IconAvailable);
                    this._forecastEngine.ShowSettings -= new EventHandler(this._forecastEngine_ShowSettings);
                    this._forecastEngine.UpdateAvailable -= new EventHandler<UpdateAvailableEventArgs>(this._forecastEngine_UpdateAvailable);
                    this._forecastEngine.Dispose();
                }

                // release app hooks
                (Application.Current as App).OtherInstanceSignal -= new EventHandler(this.app_OtherInstanceSignal);

                // release worker
                if (this._worker != null)
                {
                    this._worker.Dispose();
                }
            }
            else
            {
                // intercept close to hide window only
                e.Cancel = true;

                try
                {
                    Mouse.OverrideCursor = Cursors.Wait;

                    // on close we save the settings as the user might not know how to explicitly trigger a save
                    UserSettings.Settings.Save();

                    // Hidden only after the save succeeds; if the save throws, the window stays
                    // visible under the error message.
                    this.Visibility = Visibility.Collapsed;
                    this.ShowInTaskbar = false;
                }
                catch (Exception ex)
                {
                    UserSettings.Settings.LogException(LogSeverity.Severe, "Failed to save settings", ex);
                    // The wait cursor is cleared before the message box so it does not stay over
                    // the dialog; finally clears it again for the success path.
                    Mouse.OverrideCursor = null;
                    RenterixMessageBox.Show(
                        MainWindow.MessageBoxIcon,
                        this,
                        Properties.Resources.SaveSettingsFailed_MBMessage,
                        Properties.Resources.SaveSettingsFailed_MBTitle,
                        RenterixMessageBoxType.Ok,
                        RenterixMessageBoxIcon.Error,
                        ex);
                }
                finally
                {
                    Mouse.OverrideCursor = null;
                }
            }
        }

        /// <summary>
        /// Called when the user wants to hide the settings UI
        /// </summary>
        /// <param name="sender">unused</param>
        /// <param name="e">unused</param>
        private void buttonClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Delegate for when the background thread is done
        /// </summary>
        /// <param name="sender">The background thread</param>
        /// <param name="e">The result arguments</param>
        private void _worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // check that we didn't trigger shutdown
            if (!this._userExit)
            {
                // Restores the cursor and button set by buttonZipLookup_Click; this runs on the UI
                // thread, where the worker was started.
                Mouse.OverrideCursor = null;
                this.buttonZipLookup.IsEnabled = true;

                // Result is null when the lookup produced a zero coordinate.
                WorkerResult result = e.Result as WorkerResult;
                if (result != null)
                {
                    // Only the text boxes change here; the settings follow when their bindings
                    // push the text back.
                    this.textBoxLatitude.Text = result.Latitude.ToString("0.0000", CultureInfo.InvariantCulture);
                    this.textBoxLongitude.Text = result.Longitude.ToString("0.0000", CultureInfo.InvariantCulture);
                }
                else
                {
                    RenterixMessageBox.Show(
                        MainWindow.MessageBoxIcon,
                        this,
                        string.Format(CultureInfo.CurrentCulture, Properties.Resources.ZipLookupFailed_MBMessage, this.textBoxZip.Text),
                        Properties.Resources.ZipLookupFailed_MBTitle,
                        RenterixMessageBoxType.Ok,
                        RenterixMessageBoxIcon.Error);
                }
            }
        }

        /// <summary>
        /// Delegate for when the background thread is started
        /// </summary>
        /// <param name="sender">The background thread</param>
        /// <param name="e">Lets us pass in the zip string</param>
        private void _worker_DoWork(object sender, DoWorkEventArgs e)
        {
            // Runs on a worker thread, so the zip arrives as the argument instead of being read
            // from the text box. Either coordinate at exactly 0.0 counts as failure and leaves
            // Result null, e.g. latitude 0.0 with longitude 12.5.
            double latitude;
            double longitude;

            // lookup zip
            this._forecastEngine.ZipLookup(e.Argument as string, out latitude, out longitude);

            // check result
            if ((latitude != 0.0) && (longitude != 0.0))
            {
                // set result
                e.Result = new WorkerResult(latitude, longitude);
            }
        }

        /// <summary>
        /// Delegate for the Zip Lookup button click event
        /// </summary>
        /// <param name="sender">The ui thats fired the event</param>
        /// <param name="e">Cancelable event args</param>
        private void buttonZipLookup_Click(object sender, RoutedEventArgs e)
        {
            // avoid zip lookups while we're doing the last one!
            if (!this._worker.IsBusy)
            {
                // tell user that we're doing something
                Mouse.OverrideCursor = Cursors.Wait;
                // Disabled together with the IsBusy check, because RunWorkerAsync throws while the
                // worker is still busy.
                this.buttonZipLookup.IsEnabled = false;

                // start off the lookup async
                this._worker.RunWorkerAsync(this.textBoxZip.Text);
            }
        }

        /// <summary>
        /// Called when the user requests to view proxy settings
        /// </summary>
        /// <param name="sender">unused</param>
        /// <param name="e">unused</param>
        private void hyperlinkProxySettings_Click(object sender, RoutedEventArgs e)
        {
            // Modal and owned by this window; it receives the same settings singleton.
            Window w = new RenterixProxySettings(UserSettings.Settings.AppName, UserSettings.Settings);
            w.Icon = MainWindow.MessageBoxIcon;
            w.Owner = this;
            w.ShowDialog();
        }

        /// <summary>
        /// Called when the user clicks the menu Help About
        /// </summary>
        /// <param name="sender">Unused</param>
        /// <param name="e">Unused</param>
        private void MenuItemAbout_Click(object sender, RoutedEventArgs e)
        {
            // _about is non-null only while its dialog is open, so a second About request
            // activates that dialog instead of opening another.
            if (this._about == null)
            {
                this._about = new About();

                // if we're visible, care about centring
                if (this.Visibility == Visibility.Visible)
                {
                    // Owner and centring apply only while the settings window is shown.
                    this._about.ShowInTaskbar = false;
                    this._about.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    this._about.Owner = this;
                }

                this._about.ShowDialog();
                this._about = null;
            }
            else
            {
                this._about.Activate();
            }
        }
        #endregion
        private About _about;
        private bool _userExit;

        /// <summary>
        /// Built only when both coordinates are non-zero; carried from DoWork to RunWorkerCompleted
        /// via e.Result.
        /// </summary>
        private class WorkerResult
        {
            public double Latitude { get; private set; }
            public double Longitude { get; private set; }

            public WorkerResult(double latitude, double longitude)
            {
                this.Latitude = latitude;
                this.Longitude = longitude;
            }
        }
    }
}
