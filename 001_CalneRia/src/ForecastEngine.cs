/*
 * Keeps a bindable weather view model filled from the National Weather Service NDFD XML feeds for
 * one latitude/longitude taken from UserSettings. A System.Threading.Timer and each settings save
 * call UpdateForecast on a pool thread. Under _updateLock it downloads a 7-day document and a
 * 12-hour current-conditions document, parses them into a Raw7Day, caches icon images on disk and
 * adds a weekly update check. It then hands the Raw7Day to UpdateUIForecast through the
 * Dispatcher, so every bound property and collection changes only on the UI thread. Events report
 * the tray icon, an update URL and a request to open settings when no location is set.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Xml.Linq;
using System.Net;
using System.Threading;
using System.IO;
using System.Globalization;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Windows;
using System.Windows.Media;
using Renterix.Utils;
using System.Drawing.Drawing2D;
using System.Drawing;
using System.Drawing.Text;

namespace CalneRia
{
    /// <summary>
    /// Owns a timer and a SettingsSaved subscription, so it must be disposed to stop the hourly
    /// updates and let go of the settings object. Its public properties raise PropertyChanged only
    /// when the stored value actually changes.
    /// </summary>
    sealed class ForecastEngine : IDisposable, INotifyPropertyChanged
    {
        /// <summary>
        /// Multiplier from knots to statute miles per hour, for example 10 knots gives 11.5, which
        /// UpdateUIForecast truncates to 11 mph.
        /// </summary>
        private const double KnotsToMPH = 1.15077945;

        public event EventHandler<IconAvailableEventArgs> IconAvailable;
        public event EventHandler<UpdateAvailableEventArgs> UpdateAvailable;
        public event EventHandler RegisterNag;
        public event EventHandler ShowSettings;

        /// <summary>
        /// Set once by Dispose; UpdateForecast and Settings_SettingsSaved check it first and do
        /// nothing afterwards.
        /// </summary>
        private bool _disposed;
        private Timer _timer;
        private Dispatcher _dispatcher;
        /// <summary>
        /// Guards the location and ignore-list fields below so a settings change cannot swap them
        /// halfway through a download and parse.
        /// </summary>
        private object _updateLock;
        /// <summary>
        /// Zero in either coordinate means no location, and UpdateForecast skips the download in
        /// that case.
        /// </summary>
        private double _longitude;
        private double _latitude;
        private string _location;
        /// <summary>
        /// Makes sure ShowSettings is raised at most once for the life of this engine, however many
        /// timer ticks find no location.
        /// </summary>
        private bool _showSettingsSent;
        /// <summary>
        /// Starts false so the first CheckForSettingsChange, called from the constructor, always
        /// queues an update even when the saved coordinates are zero.
        /// </summary>
        private bool _firstUpdateStarted;
        private const int UpdateCheckIntervalDays = 7;
        /// <summary>
        /// Comma-separated text as saved in settings; it is kept so a later save can be compared
        /// against it to detect a change.
        /// </summary>
        private string _ignoreAlertsRaw;
        /// <summary>
        /// Trimmed entries of _ignoreAlertsRaw; any warning whose text contains one of them,
        /// ignoring case, is dropped.
        /// </summary>
        private List<String> _ignoreAlertsList;
        /// <summary>
        /// MinValue makes the first successful pass in UpdateForecast run the update check at once.
        /// </summary>
        private DateTime _lastUpdateCheck = DateTime.MinValue;

        /// <summary>
        /// Needs the UI Dispatcher because forecast work runs on pool threads and all property and
        /// collection changes must be posted back to it. Throws ArgumentNullException when it is
        /// null.
        /// </summary>
        public ForecastEngine(Dispatcher dispatcher)
        {
            if (dispatcher == null)
                throw new ArgumentNullException("dispatcher");

            UserSettings.Settings.SettingsSaved += new EventHandler(Settings_SettingsSaved);
            _dispatcher = dispatcher;
            _updateLock = new object();
            _ignoreAlertsList = new List<string>();

            CurrentVersion = string.Format(CultureInfo.InvariantCulture,"Renterix Weather {0} from Renterix Software", UserSettings.Settings.VersionText);
            CurrentTemp = "Loading...";

            ForecastDays = new ObservableCollection<ForecastDay>();
            // Seven fixed ForecastDay objects are created once and then changed in place;
            // UpdateUIForecast indexes them 0 through 6 and never adds or removes any.
            for (int i = 0; i < 7; i++)
            {
                ForecastDays.Add(new ForecastDay());
            }

            CurrentWarnings = new ObservableCollection<ForecastWarning>();
            WarningsVisibility = System.Windows.Visibility.Collapsed;

            //refresh every hour, starting the scheduled updates at 46 minutes past the hour

            var currentMinute = DateTime.Now.Minute;
            TimeSpan delay;

            // Example: at 10:50 the delay is 60 - 50 + 46 = 56 minutes, first tick 11:46; at 10:10
            // it is 36 minutes. At exactly minute 46 the delay is zero and the timer fires
            // immediately.
            if (currentMinute > 46)
            {
                //already past minute 46, delay until 46 minutes after the next hour
                delay = new TimeSpan(0, 60 - currentMinute + 46, 0);
            }
            else
            {
                //minute 46 of this hour is still ahead, wait until then to start
                delay = new TimeSpan(0, (46 - currentMinute), 0);
            }

            // The callback runs on a thread-pool thread every hour after the first delay; each run
            // takes _updateLock, so overlapping ticks queue up instead of running in parallel.
            _timer = new Timer(
                UpdateForecast,
                null,
                delay,
                new TimeSpan(1,0,0)
                );

            // Loads the location and ignore list and queues an immediate first update, so the UI
            // fills without waiting for the first timer tick.
            CheckForSettingsChange();
        }

        /// <summary>
        /// Asks the NDFD service for the coordinates of a ZIP code and returns them through the out
        /// parameters. The answer's latLonList holds "lat,lon"; anything other than exactly two
        /// comma-separated parts leaves both at zero.
        /// </summary>
        public void ZipLookup(string zip, out double latitude, out double longitude)
        {
            // Zero is also the value that UpdateForecast treats as no location, so a failed or
            // unknown lookup leaves a pair that the caller can recognise as unset.
            latitude = 0;
            longitude = 0;

            try
            {
                using (var webClient = new WebClient())
                {
                    webClient.Headers.Add("user-agent", "Renterix Weather/" + CurrentVersion);
                    var result = XDocument.Parse(
                        webClient.DownloadString(
                            string.Format(CultureInfo.InvariantCulture, "http://www.weather.gov/forecasts/xml/sample_products/browser_interface/ndfdXMLclient.php?listZipCodeList={0}", zip)));
                    var root = result.Root;
                    var latLonList = root.Element("latLonList").Value;
                    if (latLonList != null)
                    {
                        // RemoveEmptyEntries drops blank pieces, so text such as "40.71,-74.00,"
                        // still yields two parts. TryParse leaves a value at zero when a part does
                        // not parse.
                        var parts = latLonList.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                        if (parts.Length == 2)
                        {
                            double.TryParse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture, out latitude);
                            double.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out longitude);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any download, XML or missing-element failure ends up here, and both outputs are
                // reset to zero before returning.
                UserSettings.Settings.LogException(LogSeverity.Error, string.Format(CultureInfo.InvariantCulture, "ZipLookup Failed for {0}", zip), ex);
                latitude = 0;
                longitude = 0;
            }
        }

        /// <summary>
        /// Runs whenever settings are saved; after Dispose the handler ignores the event.
        /// </summary>
        private void Settings_SettingsSaved(object sender, EventArgs e)
        {
            if (_disposed)
                return;

            CheckForSettingsChange();
        }

        /// <summary>
        /// Copies the location settings into the engine's fields and starts a background update
        /// only when the coordinates or the ignore text differ from what was last copied, or no
        /// update has been queued yet.
        /// </summary>
        private void CheckForSettingsChange()
        {
            // The description is refreshed on every save and read without the lock, so a renamed
            // location shows on the next UI update even if it triggers no new download.
            _location = UserSettings.Settings.Description;

            if (UserSettings.Settings.Latitude != _latitude ||
                UserSettings.Settings.Longitude != _longitude ||
                UserSettings.Settings.IgnoreAlerts != _ignoreAlertsRaw ||
                _firstUpdateStarted == false)
            {
                // Taking the lock waits for any running download to finish before the fields it
                // reads are replaced.
                lock (_updateLock)
                {
                    _firstUpdateStarted = true;
                    _latitude = UserSettings.Settings.Latitude;
                    _longitude = UserSettings.Settings.Longitude;
                    _ignoreAlertsRaw = UserSettings.Settings.IgnoreAlerts;
                    // Rebuilt from scratch each time; for example " Flood , Wind " yields the
                    // entries "Flood" and "Wind", and an empty or null setting leaves the list
                    // empty.
                    _ignoreAlertsList.Clear();
                    if (!string.IsNullOrEmpty(_ignoreAlertsRaw))
                    {
                        foreach (string s in _ignoreAlertsRaw.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                        {
                            _ignoreAlertsList.Add(s.Trim());
                        }
                    }
                }

                // Queued outside the lock so the saving thread does not wait for the network.
                ThreadPool.QueueUserWorkItem(UpdateForecast);
            }
        }

        /// <summary>
        /// Loads an image file, shrinks it to a 16x16 bitmap and turns it into an Icon for the
        /// notification area. When warning is true a bold "!" is drawn over it. Returns null and
        /// logs when any step fails.
        /// </summary>
        private System.Drawing.Icon IconFromImagePath(string imagePath, bool warning)
        {
            System.Drawing.Icon icon = null;
            try
            {
                var img = System.Drawing.Image.FromFile(imagePath);

                var abort = new System.Drawing.Image.GetThumbnailImageAbort(ThumbnailCallback);

                // The abort callback must be supplied to GetThumbnailImage; the source image is
                // disposed right after, since only the thumbnail is used from here on.
                var thumbnail = (Bitmap)img.GetThumbnailImage(16, 16, abort, IntPtr.Zero);
                img.Dispose();

                // The mark is drawn twice: black centred in the full 16x16 box, then red in a box
                // moved one pixel right and down, which leaves a dark edge behind the red mark.
                if (warning)
                {
                    using (var graphics = System.Drawing.Graphics.FromImage(thumbnail))
                    {
                        graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;
                        graphics.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
                        graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                        graphics.SmoothingMode = SmoothingMode.HighQuality;

                        using (var warningFont = new System.Drawing.Font(System.Drawing.SystemFonts.MessageBoxFont.Name, 16, System.Drawing.FontStyle.Bold, GraphicsUnit.Pixel))
                        {
                            var bounds = new RectangleF(0, 0, 16, 16);
                            var offsetBounds = new RectangleF(1, 1, 15, 15);
                            var sf = new StringFormat();
                            sf.Alignment = StringAlignment.Center;
                            sf.LineAlignment = StringAlignment.Center;
                            graphics.DrawString("!", warningFont, System.Drawing.Brushes.Black, bounds, sf);
                            graphics.DrawString("!", warningFont, System.Drawing.Brushes.Red, offsetBounds, sf);
                        }
                    }
                }
                // GetHicon creates a Windows icon handle from the finished bitmap, and the Icon
                // wraps that handle, so the bitmap itself can be disposed afterwards.
                icon = System.Drawing.Icon.FromHandle(thumbnail.GetHicon());
                thumbnail.Dispose();
            }
            catch (Exception ex)
            {
                UserSettings.Settings.LogException(LogSeverity.Warning,"IconFromImagePath Failed", ex);
            }
            return icon;
        }

        /// <summary>
        /// Delegate required by Image.GetThumbnailImage; returning false never asks for the
        /// thumbnail to be cancelled.
        /// </summary>
        public bool ThumbnailCallback()
        {
            return false;
        }

        /// <summary>
        /// Runs on the Dispatcher thread and copies one parsed Raw7Day into the bound properties,
        /// the warning list and the seven ForecastDay entries. It then raises IconAvailable and
        /// UpdateAvailable when there is something to report.
        /// </summary>
        private void UpdateUIForecast(Raw7Day raw7Day)
        {
            UserSettings.Settings.LogMessage(LogSeverity.Information, "UpdateUIForecast");

            // Without a description the coordinates are shown with format 0000, which rounds to
            // whole degrees: 40.7128 and -74.006 become "0041,-0074".
            if (string.IsNullOrEmpty(_location))
            {
                CurrentLocation = string.Format(CultureInfo.InvariantCulture, "{0:0000},{1:0000}", _latitude, _longitude);
            }
            else
            {
                CurrentLocation = _location;
            }

            // ForecastDate is the time the Raw7Day was created on the worker thread, not a time
            // read from the downloaded XML.
            CurrentForecastDate = string.Format(CultureInfo.CurrentCulture, "Forecast last updated on {0} at {1}.", raw7Day.ForecastDate.ToLongDateString(), raw7Day.ForecastDate.ToLongTimeString());

            try
            {
                // An empty or null CurrentIcon makes the Uri constructor throw, which is caught
                // and logged, and the previous image stays.
                this.CurrentWeatherImageSource = new BitmapImage(new Uri(raw7Day.CurrentIcon));
            }
            catch (Exception ex)
            {
                UserSettings.Settings.LogException(LogSeverity.Warning, "UpdateUIForecast: Failed to set current icon", ex);
            }

            // Missing values show as zero, so an absent current temperature reads "0°F" rather
            // than blank.
            CurrentTemp = string.Format(CultureInfo.InvariantCulture,"{0}°F", raw7Day.CurrentTemp ?? 0);
            CurrentChance = string.Format(CultureInfo.InvariantCulture,"{0}%", raw7Day.CurrentChance ?? 0);
            // Degrees default to 0, which WindDirectionFromDegrees maps to "N".
            CurrentWind = string.Format(CultureInfo.InvariantCulture,"{0}mph ({1})", (int)((raw7Day.CurrentWindKnots ?? 0) * KnotsToMPH), WindDirectionFromDegrees(raw7Day.CurrentWindDegrees ?? 0));

            string tooltipText = string.Format(CultureInfo.CurrentCulture, "Currently {0} - {1} - {2}{3}{4}", CurrentTemp, CurrentChance, CurrentWind, (string.IsNullOrEmpty(raw7Day.CurrentSummary) ? "" : " - "), raw7Day.CurrentSummary);
            // Cut to 63 characters so the text stays under 64; a long weather summary is cut off
            // in mid-word.
            if (tooltipText.Length > 63)
                tooltipText = tooltipText.Substring(0, 63);

            this.ToolTipText = tooltipText;

            // Cleared and refilled rather than replaced, so bindings to the same collection
            // instance see the new items.
            this.CurrentWarnings.Clear();
            foreach (var warning in raw7Day.Warnings)
            {
                this.CurrentWarnings.Add(warning);
            }

            var itHasWarnings = this.CurrentWarnings.Count > 0;
            this.WarningsVisibility = itHasWarnings ? Visibility.Visible : Visibility.Collapsed;

            if (!string.IsNullOrEmpty(raw7Day.CurrentIcon))
            {
                // The warning state decides both whether "!" is drawn on the icon and the flag
                // passed in IconAvailableEventArgs.
                var currentIcon = IconFromImagePath(raw7Day.CurrentIcon,itHasWarnings);
                if (currentIcon != null)
                {
                    OnIconAvailable(currentIcon, itHasWarnings);
                }
            }

            // Dates start from the time the forecast was fetched and move forward one day per
            // entry.
            var dayDate = raw7Day.ForecastDate;

            for (int i = 0; i < 7; i++)
            {

                int index;
                string dayName;
                string hiLoText = null;

                // The first entry is "Today" when the feed's first 12-hour period is named Today;
                // otherwise the first period is the night and the entry shows only the low
                // temperature.
                if (i == 0)
                {
                    if (raw7Day.IsToday)
                    {
                        index = 0;
                        dayName = "Today";
                    }
                    else
                    {
                        index = 0;
                        dayName = "Tonight";
                        // Uses MinTemps[0], which UpdateForecast fills starting at index 0
                        // whatever IsToday is.
                        hiLoText = string.Format(CultureInfo.InvariantCulture, "{0} °F", raw7Day.MinTemps[i].HasValue ? raw7Day.MinTemps[i].Value.ToString(CultureInfo.InvariantCulture) : "-");
                    }
                }
                else
                {
                    // Chances, Summaries and IconPaths hold 14 half-day periods starting at the
                    // feed's first period. With IsToday, day 3 uses period 6 (today, tonight, then
                    // day/night pairs); without it period 0 is tonight, so day 3 uses period 5.
                    if (raw7Day.IsToday)
                        index = i * 2;
                    else
                        index = i * 2 - 1;

                    dayName = dayDate.ToString("dddd");
                }

                ForecastDays[i].Chance = string.Format(CultureInfo.InvariantCulture,"{0}%", raw7Day.Chances[index] ?? 0);
                ForecastDays[i].DayDate = dayDate.ToString("MMM dd");
                ForecastDays[i].DayName = dayName;

                // MaxTemps and MinTemps use one slot per calendar day, unlike the period arrays; a
                // missing value prints as "-", giving for example "72 / -" °F.
                if (hiLoText == null)
                {
                    ForecastDays[i].HiLo = string.Format(CultureInfo.InvariantCulture,"{0} / {1} °F", raw7Day.MaxTemps[i].HasValue ? raw7Day.MaxTemps[i].Value.ToString(CultureInfo.InvariantCulture) : "-", raw7Day.MinTemps[i].HasValue ? raw7Day.MinTemps[i].Value.ToString(CultureInfo.InvariantCulture) : "-");
                }
                else
                {
                    ForecastDays[i].HiLo = hiLoText;
                }

                try
                {
                    // A null path clears the image; a path that cannot become a BitmapImage is
                    // logged and leaves the previous image for that day.
                    ForecastDays[i].ImageSource = raw7Day.IconPaths[index] == null ? null : new BitmapImage(new Uri(raw7Day.IconPaths[index]));
                }
                catch (Exception ex)
                {
                    UserSettings.Settings.LogException(LogSeverity.Warning, string.Format(CultureInfo.CurrentCulture, "UpdateUIForecast: Failed to set forecast icon {0}/{1}", i, index), ex);
                }

                ForecastDays[i].Summary = raw7Day.Summaries[index];

                // Only the date moves forward; the half-day index is computed again from i on each
                // pass.
                dayDate = dayDate.AddDays(1);
            }

            // UpdateUrl is non-null only in the pass that ran the weekly update check and got a
            // URL back.
            if (raw7Day.UpdateUrl != null)
            {
                OnUpdateAvailable(raw7Day.UpdateUrl);
            }
        }

        /// <summary>
        /// Timer and thread-pool callback that downloads and parses both NDFD documents into a
        /// fresh Raw7Day, then posts it to UpdateUIForecast on the Dispatcher. The parameter is not
        /// used.
        /// </summary>
        private void UpdateForecast(object unused)
        {
            if (_disposed)
                return;

            try
            {
                Raw7Day raw7Day = new Raw7Day();

                int i = 0;

                // Held through both downloads, all parsing and icon caching, so a settings change
                // waits until the whole pass is done.
                lock (_updateLock)
                {
                    // Either coordinate at zero counts as no location. The settings dialog is
                    // requested once through the Dispatcher and the pass ends without downloading
                    // or posting anything.
                    if (_latitude == 0 || _longitude == 0)
                    {
                        if (!_showSettingsSent)
                        {
                            _showSettingsSent = true;
                            _dispatcher.BeginInvoke((Action)OnShowSettings);
                        }
                        return;
                    }

                    UserSettings.Settings.LogMessage(LogSeverity.Information, string.Format(CultureInfo.InvariantCulture, "UpdateForecast: {0:0.00},{1:0.00}", _latitude, _longitude));

                    //http://graphical.weather.gov/xml/SOAP_server/ndfdSOAPclientByDayCheckLatLon.htm
                    var url7Day =
                        string.Format(CultureInfo.InvariantCulture,
                            "http://graphical.weather.gov/xml/sample_products/browser_interface/ndfdBrowserClientByDay.php?lat={0}&lon={1}&format=12+hourly&startDate={2:yyyy-MM-dd}&numDays=7",
                            _latitude, _longitude, DateTime.Now);

                    // Asks for a 12-hour window from now with temperature, 12-hour precipitation
                    // chance, wind speed and direction, weather, icons and watches/warnings; only
                    // the first value of each is read below.
                    var urlCurrent =
                        string.Format(CultureInfo.InvariantCulture,
                            "http://graphical.weather.gov/xml/sample_products/browser_interface/ndfdXMLclient.php?whichClient=NDFDgen&lat={0}&lon={1}&product=time-series&begin={2:yyyy-MM-ddTHH:mm:ss}&end={3:yyyy-MM-ddTHH:mm:ss}&temp=temp&pop12=pop12&wspd=wspd&wdir=wdir&wx=wx&icons=icons&wwa=wwa",
                            _latitude, _longitude, DateTime.Now, DateTime.Now.AddHours(12));

                    string xml7Day = null;
                    string xmlCurrent = null;

                    // Each download gets its own WebClient with the same User-Agent built from
                    // CurrentVersion.
                    using (var webClient = new WebClient())
                    {
                        webClient.Headers.Add("User-Agent", "Renterix Weather/" + CurrentVersion);
                        UserSettings.Settings.LogMessage(LogSeverity.Information, "UpdateForecast: Downloading 7 day forecast...");
                        xml7Day = webClient.DownloadString(url7Day);
                    }

                    using (var webClient = new WebClient())
                    {
                        webClient.Headers.Add("User-Agent", "Renterix Weather/" + CurrentVersion);
                        UserSettings.Settings.LogMessage(LogSeverity.Information, "UpdateForecast: Downloading current conditions...");
                        xmlCurrent = webClient.DownloadString(urlCurrent);
                    }

                    UserSettings.Settings.LogMessage(LogSeverity.Information, "UpdateForecast: Parsing 7 day forecast...");
                    var result7Day = XDocument.Parse(xml7Day);
                    // The chained Element calls throw NullReferenceException when any element is
                    // missing; the outer catch then logs it and this pass posts nothing to the UI.
                    var timeLayout = result7Day.Root.Element("data").Element("time-layout").Element("start-valid-time");
                    // The period name of the first start-valid-time tells whether the feed opens
                    // with a daytime period; this choice drives every index in the loops below and
                    // in UpdateUIForecast.
                    raw7Day.IsToday = timeLayout.Attribute("period-name").Value == "Today";

                    foreach (XElement e in result7Day.Root.Element("data").Element("parameters").Elements("temperature"))
                    {
                        var typeAttribute = e.Attribute("type");

                        if (typeAttribute != null)
                        {
                            if (typeAttribute.Value == "maximum")
                            {
                                var values = e.Elements("value");

                                // When the feed opens with the night, the first daily maximum
                                // belongs to tomorrow, so storing starts at slot 1 and slot 0
                                // stays null. Empty values are skipped but still use up a slot.
                                i = raw7Day.IsToday ? 0 : 1;
                                foreach (var value in values)
                                {
                                    if (!string.IsNullOrEmpty(value.Value))
                                    {
                                        raw7Day.MaxTemps[i] = Convert.ToInt32(value.Value, CultureInfo.InvariantCulture);
                                    }

                                    i++;
                                    if (i >= 7) break;
                                }

                                continue;
                            }

                            if (typeAttribute.Value == "minimum")
                            {
                                var values = e.Elements("value");

                                // Minimums always start at slot 0; at most seven values are kept.
                                i = 0;
                                foreach (var value in values)
                                {
                                    if (!string.IsNullOrEmpty(value.Value))
                                    {
                                        raw7Day.MinTemps[i] = Convert.ToInt32(value.Value, CultureInfo.InvariantCulture);
                                    }

                                    i++;
                                    if (i >= 7) break;
                                }
                            }
                        }
                    }

                    // Up to 14 half-day chances are stored in feed order; an empty value leaves
                    // that slot null.
                    var pops = result7Day.Root.Element("data").Element("parameters").Element("probability-of-precipitation").Elements("value");

                    i = 0;
                    foreach (var pop in pops)
                    {
                        if (!string.IsNullOrEmpty(pop.Value))
                        {
                            raw7Day.Chances[i] = Convert.ToInt32(pop.Value, CultureInfo.InvariantCulture);
                        }

                        i++;
                        // The break at 14 also keeps the index inside the arrays, which are sized
                        // 14 in Raw7Day.
                        if (i >= 14) break;
                    }

                    var summaries = result7Day.Root.Element("data").Element("parameters").Element("weather").Elements("weather-conditions");

                    i = 0;
                    foreach (var summary in summaries)
                    {
                        if (summary.Attribute("weather-summary") != null)
                        {
                            raw7Day.Summaries[i] = summary.Attribute("weather-summary").Value;
                        }

                        i++;
                        if (i >= 14) break;
                    }

                    // Each icon link is resolved to a local cached file; a failed cache step
                    // stores null, or a path that may not exist if the download itself failed.
                    var icons = result7Day.Root.Element("data").Element("parameters").Element("conditions-icon").Elements("icon-link");

                    i = 0;
                    foreach (var icon in icons)
                    {
                        // A WebClient is created per icon because GetLocalIconPath may call
                        // DownloadFile on it.
                        using (var webClient = new WebClient())
                        {
                            webClient.Headers.Add("User-Agent", "Renterix Weather/" + CurrentVersion);
                            raw7Day.IconPaths[i] = GetLocalIconPath(icon.Value, webClient);
                        }

                        i++;
                        if (i >= 14) break;
                    }


                    UserSettings.Settings.LogMessage(LogSeverity.Information, "UpdateForecast: Parsing current conditions...");
                    var resultCurrent = XDocument.Parse(xmlCurrent);
                    // Only the first value of each parameter is used as the current reading;
                    // Convert.ToInt32 throws on a non-integer string, which ends the whole pass.
                    var currentTemp = resultCurrent.Root.Element("data").Element("parameters").Element("temperature").Element("value");

                    if (!string.IsNullOrEmpty(currentTemp.Value))
                    {
                        raw7Day.CurrentTemp = Convert.ToInt32(currentTemp.Value, CultureInfo.InvariantCulture);
                    }

                    var currentChance = resultCurrent.Root.Element("data").Element("parameters").Element("probability-of-precipitation").Element("value");

                    if (!string.IsNullOrEmpty(currentChance.Value))
                    {
                        raw7Day.CurrentChance = Convert.ToInt32(currentChance.Value, CultureInfo.InvariantCulture);
                    }

                    var currentWindKnots = resultCurrent.Root.Element("data").Element("parameters").Element("wind-speed").Element("value");

                    if (!string.IsNullOrEmpty(currentWindKnots.Value))
                    {
                        raw7Day.CurrentWindKnots = Convert.ToInt32(currentWindKnots.Value, CultureInfo.InvariantCulture);
                    }

                    var currentWindDegrees = resultCurrent.Root.Element("data").Element("parameters").Element("direction").Element("value");

                    if (!string.IsNullOrEmpty(currentWindDegrees.Value))
                    {
                        raw7Day.CurrentWindDegrees = Convert.ToInt32(currentWindDegrees.Value, CultureInfo.InvariantCulture);
                    }

                    // Takes the text content of the first weather-conditions element, which is
                    // empty when that element carries only attributes.
                    raw7Day.CurrentSummary = resultCurrent.Root.Element("data").Element("parameters").Element("weather").Element("weather-conditions").Value;

                    using (var webClient = new WebClient())
                    {
                        webClient.Headers.Add("User-Agent", "Renterix Weather/" + CurrentVersion);
                        raw7Day.CurrentIcon = GetLocalIconPath(resultCurrent.Root.Element("data").Element("parameters").Element("conditions-icon").Element("icon-link").Value, webClient);
                    }

                    // Hazards come from the 7-day document, not the current-conditions one.
                    var hazards = result7Day.Root.Element("data").Element("parameters").Element("hazards").Element("hazard-conditions").Elements("hazard");

                    foreach (var hazard in hazards)
                    {
                        try
                        {
                            ForecastWarning fw = new ForecastWarning();
                            fw.WarningText = hazard.Attribute("phenomena").Value + " " + hazard.Attribute("significance").Value;
                            fw.WarningUrl = hazard.Element("hazardTextURL").Value;

                            // A hazard is skipped when one with the same text and URL, compared
                            // ignoring case, is already in the list, or when its text contains any
                            // ignore entry. The same flag serves both cases.
                            bool alreadyHave = false;
                            foreach (var cw in raw7Day.Warnings)
                            {
                                if (string.Compare(cw.WarningText,fw.WarningText,true) == 0 && string.Compare(cw.WarningUrl,fw.WarningUrl,true) == 0 )
                                {
                                    alreadyHave = true;
                                    break;
                                }
                            }

                            foreach (string s in _ignoreAlertsList)
                            {
                                if (fw.WarningText.IndexOf(s, 0, StringComparison.OrdinalIgnoreCase) >= 0)
                                {
                                    alreadyHave = true;
                                    break;
                                }
                            }

                            // A hazard missing phenomena, significance or hazardTextURL throws
                            // inside the try and is logged, and only that hazard is lost.
                            if (!alreadyHave)
                            {
                                raw7Day.Warnings.Add(fw);
                            }
                        }
                        catch (Exception ex)
                        {
                            UserSettings.Settings.LogException(LogSeverity.Warning, "UpdateForecast: Parse Hazard Failed",ex);
                        }
                    }
                }

                // The update check runs at most once per UpdateCheckIntervalDays.
                if (DateTime.Now - _lastUpdateCheck >= TimeSpan.FromDays(UpdateCheckIntervalDays))
                {
                    // Runs outside _updateLock and is stamped before the call, so a failing check
                    // is not retried until seven days later.
                    _lastUpdateCheck = DateTime.Now;
                    raw7Day.UpdateUrl = RenterixWebServiceProxy.CheckForUpdates(UserSettings.Settings.AppName, UserSettings.Settings.InstanceId,
                        UserSettings.Settings.VersionMajor, UserSettings.Settings.VersionMinor);
                }

                UserSettings.Settings.LogMessage(LogSeverity.Information, "UpdateForecast: Update complete, passing control to UI Update");

                // BeginInvoke queues the UI update and returns at once; the Raw7Day is not touched
                // again on this thread.
                _dispatcher.BeginInvoke(new Action<Raw7Day>(UpdateUIForecast), raw7Day);
            }
            catch (Exception ex)
            {
                // Failures are only logged; the UI keeps showing the last good forecast until the
                // next tick or settings change.
                UserSettings.Settings.LogException(LogSeverity.Warning, "UpdateForecast Failed", ex);
                var webEx = ex as WebException;
                if (webEx != null)
                {
                    // For an HTTP error the response body is read to the end and then discarded.
                    var response = webEx.Response as HttpWebResponse;
                    if (response != null)
                    {
                        using (var streamReader = new StreamReader(response.GetResponseStream()))
                        {
                            streamReader.ReadToEnd();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Maps an icon URL to a file in the IconCache folder under the settings folder,
        /// downloading it when absent or older than 30 days. Returns null for an empty link; after
        /// a failure it returns the path if one was already chosen, otherwise null.
        /// </summary>
        private string GetLocalIconPath(string iconLink, WebClient webClient)
        {
            string fullFileName = null;

            if (string.IsNullOrEmpty(iconLink))
                return null;

            try
            {
                // The name is the text after the last '/', so a link ending in "/sct.png" caches
                // as "sct.png"; a link ending in '/' gives an empty name and is rejected below.
                var fileName = Path.GetFileName(iconLink.Substring(iconLink.LastIndexOf('/') + 1));

                //check/update cache
                var iconCachePath = Path.Combine(UserSettings.Settings.SettingsFolder, "IconCache");

                if (!Directory.Exists(iconCachePath))
                    Directory.CreateDirectory(iconCachePath);

                var candidateFileName = Path.Combine(iconCachePath, fileName);
                // The root gets exactly one trailing separator so that a sibling folder whose name
                // merely starts with "IconCache" does not pass the prefix test.
                var cacheRoot = Path.GetFullPath(iconCachePath).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;

                // Rejects names whose full path resolves outside the cache folder, for example
                // ones containing "..", by throwing into the catch below, which logs it and
                // returns null.
                if (string.IsNullOrEmpty(fileName) ||
                    !Path.GetFullPath(candidateFileName).StartsWith(cacheRoot, StringComparison.OrdinalIgnoreCase))
                {
                    throw new InvalidOperationException("Icon file name is not valid: " + iconLink);
                }

                fullFileName = candidateFileName;

                // Age uses the file's last write time; a file written 31 days ago is downloaded
                // again and overwritten.
                bool update = false;

                if (File.Exists(fullFileName))
                {
                    var fileInfo = new FileInfo(fullFileName);
                    if (fileInfo.LastWriteTime < DateTime.Now.AddDays(-30))
                    {
                        update = true;
                    }
                }
                else
                {
                    update = true;
                }


                if (update)
                    webClient.DownloadFile(iconLink, fullFileName);
            }
            catch (Exception ex)
            {
                UserSettings.Settings.LogException(LogSeverity.Warning, string.Format(CultureInfo.InvariantCulture,"GetLocalIconPath: Failed to cache icon: {0}", iconLink), ex);
            }

            // The path is returned whether or not a download happened in this call.
            return fullFileName;
        }

        /// <summary>
        /// Buckets a bearing into eight 45-degree sectors centred on the compass points. Example:
        /// 23 gives "NE", 22 gives "N", 337 gives "NW" and 338 gives "N"; negative values and
        /// values of 360 or more also fall to "N".
        /// </summary>
        private string WindDirectionFromDegrees(int windInDegrees)
        {
            string windDirectionText;
            if (windInDegrees >= 22.5 && windInDegrees < 67.5)
            {
                //Northeast.
                windDirectionText = "NE";
            }
            else if (windInDegrees >= 67.5 && windInDegrees < 112.5)
            {
                //East.
                windDirectionText = "E";
            }
            else if (windInDegrees >= 112.5 && windInDegrees < 157.5)
            {
                //Southeast.
                windDirectionText = "SE";
            }
            else if (windInDegrees >= 157.5 && windInDegrees < 202.5)
            {
                //South.
                windDirectionText = "S";
            }
            else if (windInDegrees >= 202.5 && windInDegrees < 247.5)
            {
                //Southwest.
                windDirectionText = "SW";
            }
            else if (windInDegrees >= 247.5 && windInDegrees < 292.5)
            {
                //West.
                windDirectionText = "W";
            }
            else if (windInDegrees >= 292.5 && windInDegrees < 337.5)
            {
                //Northwest.
                windDirectionText = "NW";
            }
            else
            {
                //North.
                windDirectionText = "N";
            }
            return windDirectionText;
        }

        /// <summary>
        /// Raises IconAvailable on the calling thread, which is the Dispatcher thread when called
        /// from UpdateUIForecast. The handler receives the Icon and whether the "!" mark was drawn.
        /// </summary>
        private void OnIconAvailable(System.Drawing.Icon icon, bool warnings)
        {
            if (this.IconAvailable != null)
            {
                this.IconAvailable(this, new IconAvailableEventArgs(icon,warnings));
            }
        }

        private void OnUpdateAvailable(string updateUrl)
        {
            if (this.UpdateAvailable != null)
            {
                this.UpdateAvailable(this, new UpdateAvailableEventArgs(updateUrl));
            }
        }

        private void OnRegisterNag()
        {
            if (this.RegisterNag != null)
            {
                this.RegisterNag(this, EventArgs.Empty);
            }
        }

        private void OnShowSettings()
        {
            if (this.ShowSettings != null)
            {
                this.ShowSettings(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// The finalizer path only sets the disposed flag and releases no objects, since the timer
        /// and the settings may already be finalized.
        /// </summary>
        ~ForecastEngine()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Repeat calls do nothing because of the _disposed check. Disposing the timer stops
        /// further ticks; a tick already running still checks _disposed only at its start.
        /// </summary>
        private void Dispose(bool canDisposeManagedResources)
        {
            if (!_disposed)
            {
                if (canDisposeManagedResources)
                {
                    if (_timer != null)
                    {
                        _timer.Dispose();
                        _timer = null;
                    }
                    // A new delegate for the same instance and method compares equal to the one
                    // added in the constructor, so this removes that subscription.
                    UserSettings.Settings.SettingsSaved -= new EventHandler(Settings_SettingsSaved);
                }
                _disposed = true;
            }
        }

        #region INotifyPropertyChanged

        /// <summary>
        /// PropertyChanged event (per <see cref="INotifyPropertyChanged" />).
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Notify listeners that a property value has changed.
        /// </summary>
        /// <param name="propertyName">Name of the property used to notify listeners.  This
        /// value may not be null or empty.</param>
        private void NotifyPropertyChanged(string propertyName)
        {
            // Throws on a null or empty name, so the setters below must always pass their own
            // property name.
            if (propertyName == null)
                throw new ArgumentNullException("propertyName");
            if (propertyName.Length == 0)
                throw new ArgumentException("propertyName may not be empty");

            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion

        /// <summary>
        /// Setters of this and the following properties are private and raise PropertyChanged only
        /// when the new value differs; strings compare by value, image sources and collections by
        /// reference.
        /// </summary>
        public string ToolTipText
        {
            get
            {
                return _toolTipText;
            }
            private set
            {
                if (_toolTipText != value)
                {
                    _toolTipText = value;
                    NotifyPropertyChanged("ToolTipText");
                }
            }
        }

        public System.Windows.Media.ImageSource CurrentWeatherImageSource
        {
            get
            {
                return _currentWeatherImageSource;
            }
            private set
            {
                if (_currentWeatherImageSource != value)
                {
                    _currentWeatherImageSource = value;
                    NotifyPropertyChanged("CurrentWeatherImageSource");
                }
            }
        }

        public string CurrentTemp
        {
            get
            {
                return _currentTemp;
            }
            private set
            {
                if (_currentTemp != value)
                {
                    _currentTemp = value;
                    NotifyPropertyChanged("CurrentTemp");
                }
            }
        }

        public string CurrentChance
        {
            get
            {
                return _currentChance;
            }
            private set
            {
                if (_currentChance != value)
                {
                    _currentChance = value;
                    NotifyPropertyChanged("CurrentChance");
                }
            }
        }

        public string CurrentWind
        {
            get
            {
                return _currentWind;
            }
            private set
            {
                if (_currentWind != value)
                {
                    _currentWind = value;
                    NotifyPropertyChanged("CurrentWind");
                }
            }
        }

        /// <summary>
        /// Assigned once in the constructor; later updates change the seven ForecastDay items
        /// rather than replacing the collection.
        /// </summary>
        public ObservableCollection<ForecastDay> ForecastDays
        {
            get
            {
                return _forecastDays;
            }
            private set
            {
                if (_forecastDays != value)
                {
                    _forecastDays = value;
                    NotifyPropertyChanged("ForecastDays");
                }
            }
        }

        /// <summary>
        /// Assigned once in the constructor and then cleared and refilled by UpdateUIForecast on
        /// the Dispatcher thread.
        /// </summary>
        public ObservableCollection<ForecastWarning> CurrentWarnings
        {
            get
            {
                return _currentWarnings;
            }
            private set
            {
                if (_currentWarnings != value)
                {
                    _currentWarnings = value;
                    NotifyPropertyChanged("CurrentWarnings");
                }
            }
        }

        public Visibility WarningsVisibility
        {
            get
            {
                return _warningsVisibility;
            }
            private set
            {
                if (_warningsVisibility != value)
                {
                    _warningsVisibility = value;
                    NotifyPropertyChanged("WarningsVisibility");
                }
            }
        }

        public string CurrentLocation
        {
            get
            {
                return _currentLocation;
            }
            private set
            {
                if (_currentLocation != value)
                {
                    _currentLocation = value;
                    NotifyPropertyChanged("CurrentLocation");
                }
            }
        }

        public string CurrentVersion
        {
            get
            {
                return _currentVersion;
            }
            private set
            {
                if (_currentVersion != value)
                {
                    _currentVersion = value;
                    NotifyPropertyChanged("CurrentVersion");
                }
            }
        }

        public string CurrentForecastDate
        {
            get
            {
                return _currentForecastDate;
            }
            private set
            {
                if (_currentForecastDate != value)
                {
                    _currentForecastDate = value;
                    NotifyPropertyChanged("CurrentForecastDate");
                }
            }
        }

        private string _toolTipText;
        private System.Windows.Media.ImageSource _currentWeatherImageSource;
        private string _currentTemp;
        private string _currentChance;
        private string _currentWind;
        private ObservableCollection<ForecastDay> _forecastDays;
        private ObservableCollection<ForecastWarning> _currentWarnings;
        private string _currentLocation;
        private string _currentVersion;
        private string _currentForecastDate;
        private Visibility _warningsVisibility;

        /// <summary>
        /// Holds one parsed forecast while it passes from the worker thread to the UI thread. Day
        /// arrays have 7 slots, one per calendar day, and period arrays have 14, one per 12-hour
        /// period; unset slots stay null.
        /// </summary>
        class Raw7Day
        {
            public bool IsToday { get; set; }
            public DateTime ForecastDate { get; private set; }
            public int?[] MaxTemps { get; private set; }
            public int?[] MinTemps { get; private set; }
            public int?[] Chances { get; private set; }
            public string[] Summaries { get; private set; }
            public string[] IconPaths { get; private set; }

            public int? CurrentTemp { get; set; }
            public int? CurrentChance { get; set; }
            public int? CurrentWindKnots { get; set; }
            public int? CurrentWindDegrees { get; set; }
            public string CurrentSummary { get; set; }
            public string CurrentIcon { get; set; }
            public List<ForecastWarning> Warnings { get; private set; }
            public string UpdateUrl { get; set; }

            /// <summary>
            /// ForecastDate is taken when the object is created at the start of UpdateForecast, so
            /// it is the fetch time shown as "last updated".
            /// </summary>
            public Raw7Day()
            {
                this.ForecastDate = DateTime.Now;
                this.MaxTemps = new int?[7];
                this.MinTemps = new int?[7];
                // Fourteen slots cover seven days of day and night periods, matching the 14-item
                // limits in the UpdateForecast loops.
                this.Chances = new int?[14];
                this.Summaries = new string[14];
                this.IconPaths = new string[14];
                this.Warnings = new List<ForecastWarning>();
                this.UpdateUrl = null;
            }
        }
    }
}
