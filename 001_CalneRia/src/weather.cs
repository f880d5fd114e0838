using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.IO.IsolatedStorage;
using System.Net;
using System.IO;
using System.Xml;
using System.Drawing.Imaging;
using System.Diagnostics;
using System.Globalization;

namespace CalneRia
{
    /// <summary>
    /// Weather driver window
    /// </summary>
    public class Weather : System.Windows.Forms.Form
    {
        /// <summary>
        /// Length of our forecast in days
        /// </summary>
        const int ForecastLength = 7;

        /// <summary>
        /// How often to grab the forecast (millis between checks)
        /// </summary>
        const int ForecastInterval = 60 * 60 * 1000;

        /// <summary>
        /// How often to check if web is up if it was down last ping
        /// </summary>
        const int InetDownInterval = 5 * 1000;
        /// <summary>
        /// The system tray icon
        /// </summary>
        private NotifyIcon notifyIcon;

        /// <summary>
        /// Container object
        /// </summary>
        private System.ComponentModel.IContainer components;

        // the following are context menu items

        /// <summary>
        /// Menu item for Exit
        /// </summary>
        private MenuItem mnuExit;

        /// <summary>
        /// Menu item for About
        /// </summary>
        private MenuItem mnuAbout;

        /// <summary>
        /// Menu item for the Renterix Software Web Site
        /// </summary>
        private MenuItem mnuWeb;

        /// <summary>
        /// Separator 1
        /// </summary>
        private MenuItem mnuSep1;

        /// <summary>
        /// Separator 2
        /// </summary>
        private MenuItem mnuSep2;

        /// <summary>
        /// Separator 3
        /// </summary>
        private MenuItem mnuSep3;

        /// <summary>
        /// Menu item for settings
        /// </summary>
        private MenuItem mnuSettings;

        /// <summary>
        /// Menu item for registering software
        /// </summary>
        private MenuItem mnuRegister;
        
        /// <summary>
        /// The context menu structure
        /// </summary>
        private ContextMenu contextMenu;

        /// <summary>
        /// The current user's settings
        /// </summary>
        private UserSettings settings;

        /// <summary>
        /// Forecast of 7 days
        /// </summary>
        private ForecastDay[] forecastDays;

        /// <summary>
        /// Current weather information
        /// </summary>
        private CurrentWeather currentWeather;

        /// <summary>
        /// Whether or not the last call to the weather XML was successful
        /// </summary>
        private bool forecastGood;

        /// <summary>
        /// Whether or not the last ping of the NWS server succeeded
        /// </summary>
        private bool internetUp;

        /// <summary>
        /// Timer for downloading forecasts
        /// </summary>
        private System.Windows.Forms.Timer mainTimer;

        /// <summary>
        /// Remember if dialog box is up or down
        /// </summary>
        private bool settingsDialog;

        /// <summary>
        /// Remember if dialog box is up or down
        /// </summary>
        private bool aboutDialog;

        /// <summary>
        /// Remember if dialog box is up or down
        /// </summary>
        private bool registerDialog;

        /// <summary>
        /// Remember if forecast dialog box is up or down
        /// </summary>
        private bool forecastDialog;

        /// <summary>
        /// Whether or not we have checked for upgrades
        /// </summary>
        private bool upgradeChecked;

        /// <summary>
        /// Weather program constructor
        /// </summary>
        public Weather()
        {
            // initialize all components
            InitializeComponent();

            // load settings from disk (might be zero zips)
            settings = UserSettings.LoadSettings();

            // create an empty currentWeather object
            currentWeather = new CurrentWeather();

            // set forecastGood to false for now
            forecastGood = false;

            // set internetUp to false since we haven't pinged yet
            internetUp = false;

            // turn off settings dialog box until we create it
            settingsDialog = false;

            // turn of about dialog box until we create it
            aboutDialog = false;

            // turn off the register dialog box until we create it
            registerDialog = false;

            // turn off forecast window until we create it
            forecastDialog = false;

            // turn off upgrades until we check for it
            upgradeChecked = false;
        }

        /// <summary>
        /// Clean up any resources being used
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                // The container owns the tray icon and the timer, so disposing it removes the icon
                // from the tray.
                components.Dispose();
            }
            base.Dispose(disposing);                
        }
      
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(Weather));
            this.notifyIcon = new System.Windows.Forms.NotifyIcon(this.components);
            this.mainTimer = new System.Windows.Forms.Timer(this.components);
            // 
            // notifyIcon
            // 
            this.notifyIcon.Icon = ((System.Drawing.Icon)(resources.GetObject("notifyIcon.Icon")));
            this.notifyIcon.Text = "CalneRia";
            this.notifyIcon.Visible = true;
            this.notifyIcon.MouseDown += new MouseEventHandler(notifyIcon_MouseDown);
            // 
            // mainTimer
            // 
            this.mainTimer.Tick += new System.EventHandler(this.mainTimer_Tick);
            // 
            // Weather
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(115, 26);
            this.ControlBox = false;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "Weather";
            this.Opacity = 0;
            this.ShowInTaskbar = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = "CalneRia";
            this.WindowState = System.Windows.Forms.FormWindowState.Minimized;
            this.Load += new System.EventHandler(this.Weather_Load);

        }

        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            // Any exception that escapes Run is swallowed, so the process just exits.
            try
            {
                Application.EnableVisualStyles();
                Application.DoEvents();
                Application.Run(new Weather());
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Create/recreate the system tray context menu
        /// </summary>
        private void GenerateContextMenu()
        {
            // Every item is created fresh on each rebuild, so handlers and check marks from the
            // previous menu are not carried over.
            this.mnuExit = new MenuItem();
            this.mnuAbout = new MenuItem();
            this.mnuWeb = new MenuItem();
            this.mnuSep1 = new MenuItem();
            this.mnuSep2 = new MenuItem();
            this.mnuSep3 = new MenuItem();
            this.mnuSettings = new MenuItem();
            this.mnuRegister = new MenuItem();
            this.contextMenu = new ContextMenu();

            this.mnuAbout.Text = "&About CalneRia";
            this.mnuAbout.Click += new System.EventHandler(mnuAbout_Click);
            this.mnuWeb.Text = "&Renterix Software Web Site";
            this.mnuWeb.Click += new EventHandler(mnuWeb_Click);
            this.mnuSep1.Text = "-";
            this.mnuSep2.Text = "-";
            this.mnuSep3.Text = "-";
            this.mnuExit.Text = "E&xit";
            this.mnuExit.Click += new EventHandler(mnuExit_Click);
            this.mnuSettings.Text = "&Settings";
            this.mnuSettings.Click += new EventHandler(mnuSettings_Click);
            this.mnuRegister.Text = "Register CalneRia";
            this.mnuRegister.Click += new EventHandler(mnuRegister_Click);

            this.contextMenu.MenuItems.Add(this.mnuAbout);
            this.contextMenu.MenuItems.Add(this.mnuWeb);
            this.contextMenu.MenuItems.Add(this.mnuSep1);
            this.contextMenu.MenuItems.Add(this.mnuSettings);
            // The Register item appears only for unregistered users.
            if(false == this.settings.IsUserRegistered())
            {
                this.contextMenu.MenuItems.Add(this.mnuRegister);
            }

            // The zip section and its separator appear only when zips are saved. The current zip
            // is checked.
            if (this.settings.Zips.Count > 0)
            {
                this.contextMenu.MenuItems.Add(this.mnuSep2);

                foreach(ZipCode zip in this.settings.Zips)
                {
                    MenuItem item = new MenuItem();
                    item.Text = zip.ToString();
                    item.Click += new System.EventHandler(dynamicItem_Click);
                    if (this.settings.CurrentZip == zip.Zip)
                    {
                        item.Checked = true;
                    }
                    this.contextMenu.MenuItems.Add(item);
                }
            }

            this.contextMenu.MenuItems.Add(this.mnuSep3);
            this.contextMenu.MenuItems.Add(this.mnuExit);

            notifyIcon.ContextMenu = contextMenu;
        }

        /// <summary>
        /// Set up the settings and start the timer that downloads weather information
        /// </summary>
        /// <param name="sender">object sending this event</param>
        /// <param name="e">arguments from the event fired</param>
        private void Weather_Load(object sender, EventArgs e)
        {
            // With zero opacity, minimized state and no taskbar entry, the form is never seen;
            // only the tray icon is.
            Visible = false;
            Hide();
            
            GenerateContextMenu();

            // The nag takes precedence. A user with no zips who gets the nag doesn't see the
            // welcome or settings dialog this run.
            if (this.settings.DisplayRegisterNag())
            {
                PreRegister nag = new PreRegister();
                nag.ShowDialog(this);
                this.DoRegister();
            }
            else if (this.settings.Zips.Count == 0)
            {
                Welcome dlg = new Welcome();
                dlg.ShowDialog(this);
                this.DoSettings();
            }

            // The first tick comes half a second after load, and only after any nag or welcome
            // dialog has closed. internetUp is still false, so that tick takes the ping branch and
            // then switches to the hourly interval.
            mainTimer.Interval = 500;
            mainTimer.Start();
        }

        /// <summary>
        /// Exit the application
        /// </summary>
        /// <param name="sender">object sending this event</param>
        /// <param name="e">arguments from the event fired</param>
        private void mnuExit_Click(object sender, System.EventArgs e)
        {
            // Closing the main form ends Application.Run and the program. Mono ignores Close on a
            // hidden form, and its outer message loop keeps running when Exit is chosen while the
            // forecast window is open, so the forms are closed and the process is ended directly.
            Close();
            Application.Exit();
            Environment.Exit(0);
        }

        /// <summary>
        /// Display the about dialog box
        /// </summary>
        /// <param name="sender">object sending this event</param>
        /// <param name="e">arguments from the event fired</param>
        private void mnuAbout_Click(object sender, System.EventArgs e)
        {
            if (false == aboutDialog)
            {
                aboutDialog = true;
                About dlg = new About(ref settings);
                dlg.ShowDialog();
                aboutDialog = false;
            }
        }

        /// <summary>
        /// Take the user to the Renterix Software Site
        /// </summary>
        /// <param name="sender">object sending this event</param>
        /// <param name="e">arguments from the event fired</param>
        private void mnuWeb_Click(object sender, EventArgs e)
        {
            Renterix.Utils.DefaultBrowser.OpenUrl("http://www.renterix.example/");
        }

        /// <summary>
        /// Display the settings dialog box
        /// </summary>
        /// <param name="sender">object sending this event</param>
        /// <param name="e">arguments from the event fired</param>
        private void mnuSettings_Click(object sender, System.EventArgs e)
        {
            this.DoSettings();
        }

        /// <summary>
        /// Generate the settings dialog
        /// </summary>
        private void DoSettings()
        {
            // The flag stops a second settings dialog from opening from the tray menu while this
            // one is modal.
            if (false == settingsDialog)
            {
                settingsDialog = true;
                Settings dlg = new Settings(ref settings);
                if (DialogResult.OK == dlg.ShowDialog())
                {
                    // OK saves the settings, then rebuilds the menu because the zip list or
                    // current zip may have changed, then refetches.
                    settings.Save();
                    GenerateContextMenu();
                    this.DoForecast();
                }
                else
                {
                    // Cancel reloads from disk, throwing away edits the dialog made through the
                    // shared reference.
                    settings.Load();
                }
                settingsDialog = false;
            }
        }

        /// <summary>
        /// Generate the register dialog
        /// </summary>
        private void DoRegister()
        {
            if (false == registerDialog)
            {
                registerDialog = true;
                Register dlg = new Register(ref settings);
                if (DialogResult.OK == dlg.ShowDialog())
                {
                    settings.Save();
                    // The menu is rebuilt so the Register item drops out once the user is
                    // registered.
                    this.GenerateContextMenu();
                }
                registerDialog = false;
            }
        }

        /// <summary>
        /// Handle a custom generated menu item click
        /// </summary>
        /// <param name="sender">object sending this event</param>
        /// <param name="e">arguments from the event fired</param>
        private void dynamicItem_Click(object sender, EventArgs e)
        {
            MenuItem item = (MenuItem) sender;

            foreach (ZipCode zip in settings.Zips)
            {
                // Items are matched by display text. The loop doesn't stop at a match, so with
                // duplicate labels each one saves and fetches, and the last wins.
                if (zip.ToString() == item.Text)
                {
                    settings.CurrentZip = zip.Zip;
                    settings.Save();
                    this.GenerateContextMenu();
                    this.DoForecast();
                }
            }
        }

        /// <summary>
        /// Update the forecast for the chosen location
        /// </summary>
        private void DoForecast()
        {
            try
            {
                // Going offline puts the timer on a 5000 ms retry and clears internetUp. The next
                // tick then pings again instead of fetching.
                if (false == InternetUp())
                {
                    mainTimer.Stop();
                    internetUp = false;
                    mainTimer.Interval = InetDownInterval;
                    mainTimer.Start();
                    return;
                }

                // update the icon to gray
                UpdateForecastIcon(false);
                // Lets the tray repaint before the downloads block the UI thread.
                Application.DoEvents();

                // set forecastGood to false for now
                forecastGood = false;

                // if no chosen location, bail
                if ((0 == settings.CurrentZip) || (0 == settings.Zips.Count))
                {
                    return;
                }

                // go hunting for the latitude and longitude
                foreach (ZipCode zip in settings.Zips)
                {
                    if (settings.CurrentZip == zip.Zip)
                    {
                        // good, we found the correct zip code

                        string strXHTML = "";
                        string strXML = "";
                        String url = "";

                        // do the XHTML first
                        url = "http://www.weather.gov/forecasts/xml/SOAP_server/ndfdSOAPclientByDay.php?"
                            + "lat=" + zip.Latitude.ToString(CultureInfo.InvariantCulture)
                            + "&lon=" + zip.Longitude.ToString(CultureInfo.InvariantCulture)
                            + "&format=24+hourly"
                            + "&startDate=" + DateTime.Now.Year.ToString("0000") + "-" + DateTime.Now.Month.ToString("00") + "-" + DateTime.Now.Day.ToString("00")
                            + "&numDays=" + ForecastLength
                            + "&Submit=Submit"
                        ;

                        // Every request sends the same browser-style user-agent header.
                        WebClient wc = new WebClient();
                        wc.Headers.Add("user-agent", @"Mozilla/4.0 (compatible; MSIE 6.0; Windows NT 5.2;)");
                        Stream stream = wc.OpenRead(url);
                        StreamReader sr = new StreamReader(stream);
                        strXHTML = sr.ReadToEnd();
                        stream.Close();
                        sr.Close();

                        // now do the URL query for the data we're interested in
                        DateTime now = DateTime.Now;
                        // The end time is four years out, wider than any forecast, so the request
                        // spans the whole time series from now on.
                        DateTime future = now.AddYears(4);

                        // Times go out as yyyy-MM-ddTHH:mm:ss with each colon sent as %3A. Year is
                        // padded to four digits and the other fields to two.
                        url = "http://www.weather.gov/forecasts/xml/SOAP_server/ndfdXMLclient.php?"
                            + "lat=" + zip.Latitude.ToString(CultureInfo.InvariantCulture)
                            + "&lon=" + zip.Longitude.ToString(CultureInfo.InvariantCulture)
                            + "&product=time-series"
                            + "&begin=" + now.Year.ToString("0000") + "-" + now.Month.ToString("00") + "-" + now.Day.ToString("00") + "T" + now.Hour.ToString("00") + "%3A" + now.Minute.ToString("00") + "%3A" + now.Second.ToString("00")
                            + "&end=" + future.Year.ToString("0000") + "-" + future.Month.ToString("00") + "-" + future.Day.ToString("00") + "T" + future.Hour.ToString("00") + "%3A" + future.Minute.ToString("00") + "%3A" + future.Second.ToString("00")
                            + "&temp=temp&pop12=pop12&wspd=wspd&wdir=wdir&wx=wx&icons=icons&Submit=Submit";

                        wc = new WebClient();
                        wc.Headers.Add("user-agent", @"Mozilla/4.0 (compatible; MSIE 6.0; Windows NT 5.2;)");
                        stream = wc.OpenRead(url);

                        sr = new StreamReader(stream);
                        strXML = sr.ReadToEnd();
                        stream.Close();
                        sr.Close();

                        // Only ParseForecast decides forecastGood. ParseGlance's result is
                        // ignored, so current conditions may be partly filled or left at defaults.
                        forecastGood = ParseForecast(strXHTML);
                        ParseGlance(strXML);

                        // Only the first zip matching CurrentZip is fetched. If none matches,
                        // forecastGood stays false and the final update shows the failure text.
                        break;
                    }
                }
            }
            catch (Exception) 
            {
                // Any download or parse exception lands here. The update below then shows the
                // failure tooltip and the default icon.
                forecastGood = false;
            }

            UpdateForecastIcon(true);
        }

        /// <summary>
        /// Make the tray icon an appropriate forecast
        /// </summary>
        /// <param name="bColor">Colorful icon or grayscale icon?</param>
        private void UpdateForecastIcon(bool bColor)
        {
            try
            {
                if (forecastGood)
                {
                    String imagePath;

                    // if it's night time, show the current weather, otherwise show the forecast
                    if (DateTime.Now.Hour >= 18)
                    {
                        imagePath = currentWeather.IconPath;
                    }
                    else
                    {
                        imagePath = forecastDays[0].IconPath;
                    }

                    IsolatedStorageFileStream stream = new IsolatedStorageFileStream(imagePath, FileMode.Open);
                    Image image = Image.FromStream(stream);
                    Image.GetThumbnailImageAbort callback = new Image.GetThumbnailImageAbort(ThumbnailCallback);
                    // Tray icons are 16x16. The abort callback and the zero IntPtr are required
                    // arguments of GetThumbnailImage and are not used otherwise.
                    Bitmap bitmap = (Bitmap) image.GetThumbnailImage(16, 16, callback, new IntPtr());

                    if (false == bColor)
                    {
                        notifyIcon.Text = "Updating forecast...";
                        // fade it to grayscale
                        for (int i = 0; i < bitmap.Width; i++)
                        {
                            for (int j = 0; j < bitmap.Height; j++)
                            {
                                Color color = bitmap.GetPixel(i, j);
                                // Plain average of the three channels, for example (200, 100, 30)
                                // gives 110. The three-argument FromArgb makes every pixel opaque.
                                int grayscale = (color.R + color.G + color.B) / 3;
                                Color newpixel = Color.FromArgb(grayscale, grayscale, grayscale);
                                bitmap.SetPixel(i, j, newpixel);
                            }
                        }

                        // On a 16x16 icon these set pixels at x 14, 12 and 10 on rows 13 and 14.
                        // That gives three short marks in the lower right corner, shown only while
                        // updating.
                        bitmap.SetPixel(bitmap.Width - 2, bitmap.Height - 2, SystemColors.ControlText);
                        bitmap.SetPixel(bitmap.Width - 4, bitmap.Height - 2, SystemColors.ControlText);
                        bitmap.SetPixel(bitmap.Width - 6, bitmap.Height - 2, SystemColors.ControlText);
                        bitmap.SetPixel(bitmap.Width - 2, bitmap.Height - 3, SystemColors.ControlText);
                        bitmap.SetPixel(bitmap.Width - 4, bitmap.Height - 3, SystemColors.ControlText);
                        bitmap.SetPixel(bitmap.Width - 6, bitmap.Height - 3, SystemColors.ControlText);
                    }
                    else
                    {
                        // The zip is padded to five digits, so 2134 shows as "02134".
                        // NotifyIcon.Text allows at most 63 characters. Longer text throws, and
                        // the catch below then skips the icon change too.
                        notifyIcon.Text = settings.CurrentZip.ToString("00000") + ": " + currentWeather.ToString();
                    }

                    IntPtr hicon = bitmap.GetHicon();
                    Icon icon = Icon.FromHandle(hicon);

                    notifyIcon.Icon = icon;
                    bitmap.Dispose();
                    image.Dispose();
                    stream.Close();
                }
                else
                {
                    if (false == bColor)
                    {
                        notifyIcon.Text = "Updating forecast...";
                    }
                    else
                    {
                        notifyIcon.Text = "Update failed at " + DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToShortTimeString();
                        // Main.ico lies in the program's folder, whatever the current directory.
                        notifyIcon.Icon = new Icon(Path.Combine(Application.StartupPath, "Main.ico"));
                    }
                }
            }
            catch 
            {
            }
        }

        /// <summary>
        /// Thumbnail image abort callback (never aborts)
        /// </summary>
        /// <returns>Always false</returns>
        public bool ThumbnailCallback()
        {
            return false;
        }

        /// <summary>
        /// Parse forecast XML into value objects
        /// </summary>
        /// <param name="forecast">Forecast XML</param>
        /// <returns>True of false, successfully parsed?</returns>
        private bool ParseForecast(string forecast)
        {
            // Only a thrown exception or a missing precipitation series makes the result false.
            // Bad single values just mark a day invalid.
            bool bRetVal = true;

            // create an array
            forecastDays = new ForecastDay[ForecastLength];

            // populate each element with a new ForecastDay object
            for (int i = 0; i < ForecastLength; i++)
            {
                forecastDays[i] = new ForecastDay();
            }

            // populate each day object to 7 days away, starting with today
            DateTime now = DateTime.Now;
            for (int i = 0; i < ForecastLength; i++)
            {
                forecastDays[i].Day = now;
                now = now.AddDays(1);
            }

            // open the XML document
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(forecast);

                int j;

                // first, try to get maximum and minimum temperatures, mark a row as invalid if unable to set everything
                XmlNodeList temperatures = doc.GetElementsByTagName("temperature");
                // Each series fills days from index 0 and stops after ForecastLength values; extra
                // values are ignored. A missing type attribute throws and ends the whole parse as
                // failed.
                for (int i = 0; i < temperatures.Count; i++)
                {
                    if (@"maximum" == temperatures[i].Attributes["type"].Value)
                    {
                        XmlNodeList children = temperatures[i].ChildNodes;
                        j = 0;
                        for (int k = 0; k < children.Count; k++)
                        {
                            if (@"value" == children[k].Name)
                            {
                                try
                                {
                                    forecastDays[j].MaxTemp = Convert.ToInt32(children[k].InnerText);
                                    j++;
                                    if (j >= ForecastLength)
                                    {
                                        break;
                                    }
                                }
                                catch
                                {
                                    // j is not advanced on a bad value, so the next value is
                                    // written into the same day.
                                    forecastDays[j].Valid = false;
                                }
                            }
                        }
                    }

                    if (@"minimum" == temperatures[i].Attributes["type"].Value)
                    {
                        XmlNodeList children = temperatures[i].ChildNodes;
                        j = 0;
                        for (int k = 0; k < children.Count; k++)
                        {
                            if (@"value" == children[k].Name)
                            {
                                try
                                {
                                    forecastDays[j].MinTemp = Convert.ToInt32(children[k].InnerText);
                                    j++;
                                    if (j >= ForecastLength)
                                    {
                                        break;
                                    }
                                }
                                catch
                                {
                                    forecastDays[j].Valid = false;
                                }
                            }
                        }
                    }

                }

                // then, try to get precipitation potential, and mark a row as invalid if unable to set
                XmlNodeList precipitations = doc.GetElementsByTagName("probability-of-precipitation");

                if (precipitations.Count > 0)
                {
                    XmlNodeList children = precipitations[0].ChildNodes;
                    j = 0;

                    bool isFirst = true;

                    for (int k = 0; k < children.Count; k++)
                    {
                        if (@"value" == children[k].Name)
                        {
                            // only every other value is used
                            if (isFirst)
                            {
                                isFirst = false;

                                try
                                {
                                    forecastDays[j].PrecipitationChance = Convert.ToInt32(children[k].InnerText);
                                    j++;
                                    if (j >= ForecastLength)
                                    {
                                        break;
                                    }
                                }
                                catch
                                {
                                    forecastDays[j].Valid = false;
                                }
                            }
                            else
                            {
                                isFirst = true;
                            }
                        }
                    }
                }
                else
                {
                    // Without a precipitation series the whole forecast counts as failed, unlike
                    // missing temperatures, summaries or icons.
                    bRetVal = false;
                }

                // then, try to get a weather summary, and mark a row as invalid if unable to set
                XmlNodeList summaries = doc.GetElementsByTagName("weather-conditions");
                j = 0;
                for (int i = 0; i < summaries.Count; i++)
                {
                    try
                    {
                        // A missing weather-summary attribute throws here and is caught per
                        // element. The day is marked invalid and j stays put.
                        forecastDays[j].Summary = summaries[i].Attributes["weather-summary"].Value;
                        j++;
                        if (j >= ForecastLength)
                        {
                            break;
                        }
                    }
                    catch
                    {
                        forecastDays[j].Valid = false;
                    }
                }

                // then, try to get the link to the icon for the weather, and mark the row as invalid if unable to set
                XmlNodeList iconLinks = doc.GetElementsByTagName("icon-link");
                j = 0;
                for (int i = 0; i < iconLinks.Count; i++)
                {
                    try
                    {
                        // An empty string comes back when the image can't be fetched. That day
                        // then has no usable icon, but it stays valid.
                        forecastDays[j].IconPath = this.GetLocalImagePath(iconLinks[i].InnerText);
                        j++;
                        if (j >= ForecastLength)
                        {
                            break;
                        }
                    }
                    catch
                    {
                        forecastDays[j].Valid = false;
                    }
                }
            }
            catch (Exception)
            {
                bRetVal = false;
            }

            return bRetVal;
        }

        /// <summary>
        /// Parse XML into the current weather object
        /// </summary>
        /// <param name="glance">Glance page relevant XML</param>
        /// <returns>True of False, successfully populated current weather?</returns>
        private bool ParseGlance(string glance)
        {
            // recreate our currentWeather object
            currentWeather = new CurrentWeather();

            bool bRetVal = true;

            // open the XML document
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(glance);

                // first, try to get the current temperature
                XmlNodeList temps = doc.GetElementsByTagName("temperature");

                // Only the first temperature element is read, and only when its type is hourly.
                // Otherwise Temp keeps its default.
                if (temps.Count >= 1)
                {
                    if (@"hourly" == temps[0].Attributes["type"].Value)
                    {
                        // Only the second child is read, and only if it is a value element. This
                        // holds for every series in this method.
                        XmlNodeList children = temps[0].ChildNodes;

                        if (children.Count >= 2)
                        {
                            if ("value" == children[1].Name)
                            {
                                try
                                {
                                    currentWeather.Temp = Convert.ToInt32(children[1].InnerText);
                                }
                                catch
                                {
                                    bRetVal = false;
                                }
                            }
                        }
                    }
                }

                // Each series below is independent. A missing element leaves that field at its
                // default and does not change the result.
                XmlNodeList precip = doc.GetElementsByTagName("probability-of-precipitation");

                if (precip.Count > 0)
                {
                    XmlNodeList children = precip[0].ChildNodes;
                    if (children.Count >= 2)
                    {
                        if ("value" == children[1].Name)
                        {
                            try
                            {
                                currentWeather.PrecipitationChance = Convert.ToInt32(children[1].InnerText);
                            }
                            catch
                            {
                                bRetVal = false;
                            }
                        }
                    }
                }

                XmlNodeList windSpeeds = doc.GetElementsByTagName("wind-speed");
                if (windSpeeds.Count > 0)
                {
                    XmlNodeList children = windSpeeds[0].ChildNodes;
                    if (children.Count >= 2)
                    {
                        if ("value" == children[1].Name)
                        {
                            try
                            {
                                currentWeather.SetWindSpeedFromKnots(Convert.ToInt32(children[1].InnerText));
                            }
                            catch
                            {
                                bRetVal = false;
                            }
                        }
                    }
                }

                XmlNodeList windDirections = doc.GetElementsByTagName("direction");
                if (windDirections.Count > 0)
                {
                    XmlNodeList children = windDirections[0].ChildNodes;
                    if (children.Count >= 2)
                    {
                        if ("value" == children[1].Name)
                        {
                            try
                            {
                                currentWeather.SetWindDirectionFromDegrees(Convert.ToInt32(children[1].InnerText));
                            }
                            catch
                            {
                                bRetVal = false;
                            }
                        }
                    }
                }

                XmlNodeList summaries = doc.GetElementsByTagName("weather-conditions");
                if (summaries.Count >= 1)
                {
                    try
                    {
                        currentWeather.Summary = summaries[0].Attributes["weather-summary"].Value;
                    }
                    catch
                    {
                        bRetVal = false;
                    }
                }

                XmlNodeList iconLinks = doc.GetElementsByTagName("icon-link");
                if (iconLinks.Count >= 1)
                {
                    try
                    {
                        currentWeather.IconPath = this.GetLocalImagePath(iconLinks[0].InnerText);
                    }
                    catch
                    {
                        bRetVal = false;
                    }
                }
            }
            catch (Exception)
            {
                bRetVal = false;
            }

            return bRetVal;
        }

        /// <summary>
        /// Get a locally cached image path and download the image to local storage if it's not already there
        /// </summary>
        /// <param name="imgUrl">The URL of the remote image</param>
        /// <returns>The name of the image in isolated storage, or an empty string</returns>
        private string GetLocalImagePath(string imgUrl)
        {
            string local = "";

            if (1 > imgUrl.Length)
            {
                return local;
            }

            int lastSlash = imgUrl.LastIndexOf('/');
            if (-1 == lastSlash)
            {
                return local;
            }

            if (lastSlash == imgUrl.Length)
            {
                return local;
            }

            // The cache is keyed by file name alone, so "a/b/c.png" and "x/c.png" share one stored
            // image.
            string imgName = imgUrl.Substring(lastSlash + 1, imgUrl.Length - lastSlash - 1);

            try
            {
                // Opening with FileMode.Open is the cache test; an empty file counts as missing.
                // Only FileNotFoundException triggers a download; other errors reach the caller's
                // catch.
                IsolatedStorageFileStream isos = new IsolatedStorageFileStream(imgName, FileMode.Open);
                long length = isos.Length;
                isos.Close();
                if (length == 0)
                    throw new FileNotFoundException();
                local = imgName;
            }
            catch (FileNotFoundException)
            {
                IsolatedStorageFileStream isos = null;
                HttpWebResponse response = null;
                try
                {
                    isos = new IsolatedStorageFileStream(imgName, FileMode.Create);
                    HttpWebRequest request = (HttpWebRequest)WebRequest.Create(imgUrl);
                    response = (HttpWebResponse)request.GetResponse();

                    Stream stream = response.GetResponseStream();

                    Image image = Image.FromStream(stream);

                    // Every image is saved as JPEG under its original name, whatever its source
                    // format.
                    image.Save(isos, ImageFormat.Jpeg);

                    // The name is returned only for an image with nonzero size.
                    if ((image.Width > 0) && (image.Height > 0))
                    {
                        local = imgName;
                    }

                    image.Dispose();
                    stream.Close();
                    response.Close();
                    isos.Close();

                }
                catch
                {
                    local = "";
                    if (response != null)
                        response.Close();
                    if (isos != null)
                        isos.Close();
                }
            }

            return local;
        }

        /// <summary>
        /// Show the forecast window after data is good
        /// </summary>
        private void ShowForecastWindow()
        {
            // The flag keeps a second forecast window from opening while this modal one is up.
            if (false == forecastDialog)
            {
                forecastDialog = true;

                // If no saved zip matches, the window title falls back to the bare number,
                // unpadded, so 2134 stays "2134".
                string currentCity = settings.CurrentZip.ToString();
                foreach (ZipCode zip in settings.Zips)
                {
                    if (zip.Zip == settings.CurrentZip)
                    {
                        currentCity = zip.ToString();
                    }
                }
                Forecast form = new Forecast(ref forecastDays, ref currentWeather, currentCity);

                form.ShowDialog(this);
                forecastDialog = false;
            }
        }

        /// <summary>
        /// Mouse clicked in system tray
        /// </summary>
        /// <param name="sender">The object sending the mouse down message</param>
        /// <param name="e">Argument to the mouse down message</param>
        private void notifyIcon_MouseDown(object sender, MouseEventArgs e)
        {
            // Only a left click opens the forecast, and only after a successful parse; the right
            // button brings up the context menu.
            if ((MouseButtons.Left == e.Button) && forecastGood)
            {
                ShowForecastWindow();
            }
        }

        /// <summary>
        /// Ping the NWS server to see if the internet is up or not
        /// </summary>
        /// <returns>True or false, is the internet up?</returns>
        private bool InternetUp()
        {
            bool bRetVal = false;

            try
            {
                WebClient wc = new WebClient();
                wc.Headers.Add("user-agent", @"Mozilla/4.0 (compatible; MSIE 6.0; Windows NT 5.2;)");
                try
                {
                    // Reachability means only that this server answered a GET. Any failure,
                    // including a slow or refused response, counts as down.
                    Stream stream = wc.OpenRead(@"http://www.weather.gov/forecasts/xml/SOAP_server/ndfdXMLserver.php");
                    stream.Close();
                    bRetVal = true;
                }
                catch
                {
                    bRetVal = false;
                }
            }
            catch
            {
                bRetVal = false;
            }

            return bRetVal;
        }

        /// <summary>
        /// See if there is an upgrade available
        /// </summary>
        /// <returns>True if the server reports an available upgrade</returns>
        private bool UpgradeAvailable()
        {
            bool bRetVal = false;

            try
            {
                WebClient wc = new WebClient();
                wc.Headers.Add("user-agent", @"Mozilla/4.0 (compatible; MSIE 6.0; Windows NT 5.2;)");
                try
                {
                    FileVersionInfo fvi = FileVersionInfo.GetVersionInfo(Application.ExecutablePath);
                    // The version goes as major.minor with the minor padded to two digits, so 1.5
                    // is sent as "1.05".
                    String url = "http://www.renterix.example/upgrade.asp?product=weather&version=" + fvi.ProductMajorPart + "." + fvi.ProductMinorPart.ToString("00");
                    Stream stream = wc.OpenRead(url);
                    StreamReader sr = new StreamReader(stream);
                    string result = sr.ReadToEnd();
                    // Any response containing "available" counts as an upgrade. Failures count as
                    // none.
                    if (-1 != result.IndexOf("available"))
                    {
                        bRetVal = true;
                    }
                    sr.Close();
                    stream.Close();
                }
                catch
                {
                    bRetVal = false;
                }
            }
            catch
            {
                bRetVal = false;
            }

            return bRetVal;
        }

        /// <summary>
        /// Handle the main timer tick
        /// </summary>
        /// <param name="sender">Forms timer object</param>
        /// <param name="e">Event associated with the timer</param>
        private void mainTimer_Tick(object sender, EventArgs e)
        {
            // While offline, each tick pings first. The timer is stopped for the ping and for any
            // upgrade dialog because the modal loop still pumps timer messages, and a tick during
            // a modal dialog would start a second ping.
            if (false == internetUp)
            {
                mainTimer.Stop();
                if (true == this.InternetUp())
                {
                    internetUp = true;
                    // The upgrade check runs once per run, on the first successful ping.
                    if (false == upgradeChecked)
                    {
                        upgradeChecked = true;
                        if (UpgradeAvailable())
                        {
                            Upgrade dlg = new Upgrade();
                            if (DialogResult.OK == dlg.ShowDialog(this))
                            {
                                // The browser opens only if the user confirms the upgrade dialog.
                                Renterix.Utils.DefaultBrowser.OpenUrl("http://www.renterix.example/link/?link=8002");
                            }
                        }
                    }
                    // The hourly interval is set and the timer restarted before fetching. If
                    // DoForecast then finds the server down, it overrides this with the 5 second
                    // retry and clears internetUp.
                    mainTimer.Interval = ForecastInterval;
                    mainTimer.Start();
                    this.DoForecast();
                }
                else
                {
                    mainTimer.Start();
                }
            }
            else
            {
                // Online ticks come hourly and just refetch.
                this.DoForecast();
            }
        }

        /// <summary>
        /// Take the user to registration page
        /// </summary>
        /// <param name="sender">object sending this event</param>
        /// <param name="e">arguments from the event fired</param>
        private void mnuRegister_Click(object sender, EventArgs e)
        {
            this.DoRegister();
        }
    }
}
