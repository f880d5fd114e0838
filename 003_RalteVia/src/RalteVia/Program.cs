/*
 * Starts the program as a single instance guarded by a named mutex, picks a run mode from the
 * first command-line argument, and then shows the verbose dialog, shows the settings form, or runs
 * the follow engine with no window while appending its log lines to a file. Exception handlers are
 * attached only for that run and detached in the finally block before the mutex is released. Any
 * exception they catch shows a dialog and then ends the application.
 */
using RalteVia;
using System;
using System.Windows.Forms;
using System.Threading;
using System.IO;
using Settings = RalteVia.UserSettings;

namespace RalteVia
{
	static class Program
	{
		[STAThreadAttribute()]
		static void Main(String[] args)
		{
      // A named mutex is visible to other processes, so a second launch finds it already held.
      using (Mutex mutex = new Mutex(false, "RalteVia.SingleInstanceMutex"))
      {
        Application.SetCompatibleTextRenderingDefault(false);
        Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);
        if (OSFeature.Feature.IsPresent(OSFeature.Themes))
        {
          Application.EnableVisualStyles();
          Application.DoEvents();
        }

        // Waits up to 500 ms; if another instance still holds the mutex, the wait times out and
        // the message box below is shown instead.
        if (mutex.WaitOne(500))
        {
          try
          {
            Application.ThreadException += new ThreadExceptionEventHandler(Application_ThreadException);
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);

            // Force the profile to load
            Settings s = UserSettings.Settings;

            // Only an exact, case-sensitive match on args[0] changes the mode, so no arguments,
            // "/Silent" or any other value all keep Verbose.
            FollowerRunMode mode = FollowerRunMode.Verbose;

            // Settings mode if /settings is passed, silent mode if /silent is passed
            if (args.Length > 0)
            {
              if (args[0] == "/settings")
                mode = FollowerRunMode.Settings;
              else if (args[0] == "/silent")
                mode = FollowerRunMode.Silent;
            }

            switch (mode)
            {
              case FollowerRunMode.Verbose:
                Application.Run(new VerboseRunDialog());
                break;
              case FollowerRunMode.Settings:
                Application.Run(new FollowerSettings());
                break;
              case FollowerRunMode.Silent:
              default:
                try
                {
                  FollowEngine followEngine = new FollowEngine(false, null);
                  followEngine.LogLineAvailable += new LogLineAvailableEventHandler(followEngine_LogLineAvailable);
                  followEngine.RunEngine();
                  // Removal works with a fresh delegate because delegates compare equal when
                  // target and method match.
                  followEngine.LogLineAvailable -= new LogLineAvailableEventHandler(followEngine_LogLineAvailable);
                }
                catch (Exception)
                {
                  // Failed to run in silent mode
                }
                break;
            }
          }
          finally
          {
            Application.ThreadException -= new ThreadExceptionEventHandler(Application_ThreadException);
            AppDomain.CurrentDomain.UnhandledException -= new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);

            mutex.ReleaseMutex();
          }

        }
        else
        {
          MessageBox.Show("RalteVia is already running", "RalteVia", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }
      }
		}

		static void followEngine_LogLineAvailable(object sender, LogLineEventArgs e)
		{
			// Reads the log path again and opens and closes the file for each line, ending each
			// entry with CRLF.
			File.AppendAllText(UserSettings.Settings.LogPath, e.LogLine + "\r\n");
		}

		static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
		{
			// ExceptionObject need not be an Exception; in that case the cast yields null.
			HandleException(e.ExceptionObject as Exception);
		}

		static void Application_ThreadException(object sender, ThreadExceptionEventArgs e)
		{
			HandleException(e.Exception);
		}

		static void HandleException(Exception ex)
		{
			try
			{
				using (Mutex mutex = new Mutex(false, "RalteVia.HandleExceptionMutex"))
				{
					// Only the first faulting thread in this process shows the dialog; any other
					// thread that faults blocks on the mutex until the dialog is closed and the
					// mutex is released.
					if (mutex.WaitOne(1))
					{
						using (UnhandledExceptionDialog excDlg = new UnhandledExceptionDialog(ex))
            {
              excDlg.ShowDialog();
            }

					}
					else
						mutex.WaitOne();
					// Both branches leave this thread owning the mutex, so it is released once
					// here.
					mutex.ReleaseMutex();
				}
			}
			finally
			{
				// Runs even if showing the dialog throws.
				Application.Exit();
			}
		}

    enum FollowerRunMode
    {
      Silent,
      Verbose,
      Settings
    }
	}
}
