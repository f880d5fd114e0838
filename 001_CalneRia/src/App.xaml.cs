namespace CalneRia
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Windows;
    using System.Windows.Media.Imaging;
    using Renterix.Utils;
    using Renterix.Utils.Xaml;
    using CalneRia.Properties;
    using Microsoft.Shell;


    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application, ISingleInstanceApp
    {
        /// <summary>
        /// The unique single instance id
        /// </summary>
        private const string SingleInstanceId = "{7936E270-1313-4187-857D-243A09C83673}";

        /// <summary>
        /// Gets or sets the Settings singleton
        /// </summary>
        private UserSettings _settings;

        /// <summary>
        /// This is called after the library has checked our for secondary instances.
        /// </summary>
        public event EventHandler OtherInstanceSignal;

        /// <summary>
        /// Application entry point
        /// </summary>
        [STAThread]
        public static void Main()
        {
            // Only the first process holding this id runs the application; a later launch skips
            // straight to exit, and the running instance receives SignalExternalCommandLineArgs
            // instead.
            if (SingleInstance<App>.InitializeAsFirstInstance(SingleInstanceId))
            {
                var application = new App();
                // InitializeComponent reads App.xaml, whose StartupUri opens MainWindow once
                // startup completes, so OnStartup has loaded the settings before the window binds
                // to them.
                application.InitializeComponent();
                application.Run();

                // Runs only after Run returns, once the application has shut down.
                SingleInstance<App>.Cleanup();
            }
        }

        /// <summary>
        /// Raises the System.Windows.Application.Startup event.
        /// </summary>
        /// <param name="e">A System.Windows.StartupEventArgs that contains the event data.</param>
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            // UI-thread exceptions and exceptions on other threads both end in
            // ShowExceptionAndDie.
            this.DispatcherUnhandledException += new System.Windows.Threading.DispatcherUnhandledExceptionEventHandler(this.App_DispatcherUnhandledException);
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(this.CurrentDomain_UnhandledException);

            // load the common settings data
            this._settings = UserSettings.Settings;
            this._settings.Load();
            this._settings.LogMessage(LogSeverity.Information, "OnStartup");
        }

        /// <summary>
        /// Last-chance handler for errors in background threads etc...
        /// </summary>
        /// <param name="sender">The sender object</param>
        /// <param name="e">The exception information</param>
        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // ExceptionObject need not be an Exception; the cast then yields null and null is
            // passed on. The handler may run on a background thread, so the dialog and the
            // shutdown are run on the UI thread.
            this.Dispatcher.Invoke(new Action<Exception>(this.ShowExceptionAndDie), e.ExceptionObject as Exception);
        }

        /// <summary>
        /// Delegate for unhandled UI exceptions
        /// </summary>
        /// <param name="sender">The sender object (the UI dispatcher)</param>
        /// <param name="e">the UI dispatcher exception arguments</param>
        private void App_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            this.ShowExceptionAndDie(e.Exception);
            // Marking it handled stops the dispatcher from rethrowing; shutdown has already been
            // requested.
            e.Handled = true;
        }

        /// <summary>
        /// Shows the exception and die.
        /// </summary>
        /// <param name="ex">The exception to display</param>
        private void ShowExceptionAndDie(Exception ex)
        {
            // Failures here, including _settings still being null before OnStartup sets it, are
            // swallowed so that Shutdown(1) always runs; exit code 1 then appears in OnExit's log
            // line.
            try
            {
                this._settings.LogException(LogSeverity.Severe, "Unhandled Exception", ex);
                RenterixMessageBox.Show(
                    new BitmapImage(new Uri(@"pack://application:,,,/weather.ico")),
                    this.MainWindow,
                    CalneRia.Properties.Resources.FatalError_MBMessage,
                    CalneRia.Properties.Resources.FatalError_MBTitle,
                    RenterixMessageBoxType.Ok,
                    RenterixMessageBoxIcon.Error,
                    ex);
            }
            catch
            {
                // don't cascade failures here
            }
            finally
            {
                // only errors that we care about are sent here. We're going to shutdown!
                this.Shutdown(1);
            }
        }

        /// <summary>
        /// Raises the System.Windows.Application.Exit event.
        /// </summary>
        /// <param name="e">A System.Windows.ExitEventArgs that contains the event data.</param>
        protected override void OnExit(ExitEventArgs e)
        {
            // ensure that the settings object is saved
            try
            {
                // A failed save is logged rather than rethrown so that exit still completes.
                this._settings.Save();
            }
            catch (Exception ex)
            {
                this._settings.LogException(LogSeverity.Severe, "OnExit: Failed to save settings", ex);
            }

            // log a stop message
            this._settings.LogMessage(LogSeverity.Information, string.Format(CultureInfo.InvariantCulture, "OnExit, Exit Code = {0}", e.ApplicationExitCode));

            // Removing a freshly created delegate works because delegates compare equal by target
            // and method.
            this.DispatcherUnhandledException -= new System.Windows.Threading.DispatcherUnhandledExceptionEventHandler(this.App_DispatcherUnhandledException);
            AppDomain.CurrentDomain.UnhandledException -= new UnhandledExceptionEventHandler(this.CurrentDomain_UnhandledException);
            base.OnExit(e);
        }

        /// <summary>
        /// This is called when the application is run and another instance is detected.
        /// </summary>
        /// <param name="args">The application args.</param>
        /// <returns>true if successful</returns>
        public bool SignalExternalCommandLineArgs(IList<string> args)
        {
            if (this.OtherInstanceSignal != null)
            {
                this.OtherInstanceSignal(this, EventArgs.Empty);
            }

            // The other launch's arguments are ignored and true is always returned.
            return true;
        }
    }
}
