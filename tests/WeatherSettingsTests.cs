/*
 * Tests the weather program's UserSettings singleton and the RenterixSettingsBase rules under it:
 * setter checks on Zip and on the coordinates, a save-and-load round trip under a comma-decimal
 * culture, fallback for bad or missing stored values, and the log switch. The extern alias takes
 * UserSettings from the assembly referenced as wpf. Every fact shares one static Settings object
 * and one Settings.xml in its folder, so each test sets the values it then checks.
 */
extern alias wpf;

using System;
using System.Globalization;
using System.IO;
using System.Threading;
using Renterix.Utils;
using Xunit;
using UserSettings = wpf::CalneRia.UserSettings;

namespace Tests
{
    /// <summary>
    /// The WPF weather program's settings and the RenterixSettingsBase rules they rest on.
    /// </summary>
    [Collection("stand-in")]
    public class WeatherSettingsTests
    {
        /// <summary>
        /// This is the shared singleton, so a value left here by one fact is seen by the next
        /// unless it is set again.
        /// </summary>
        private static readonly UserSettings Settings = UserSettings.Settings;

        private static string SettingsFile
        {
            get { return Path.Combine(Settings.SettingsFolder, "Settings.xml"); }
        }

        [Fact]
        public void ZipMustBeFiveDigitsAtMost()
        {
            Settings.Zip = "02134";
            // A rejected value throws and leaves the earlier "02134" in place; null is accepted
            // and clears the Zip.
            Assert.Throws<ArgumentException>(() => Settings.Zip = "021345");
            Assert.Throws<ArgumentException>(() => Settings.Zip = "02a34");
            Assert.Equal("02134", Settings.Zip);
            Settings.Zip = null;
            Assert.Null(Settings.Zip);
        }

        [Fact]
        public void CoordinatesMustBeInRange()
        {
            // The bounds are inclusive, so -90 and 180 are accepted, while 90.5 and -180.5 throw
            // without being stored.
            Settings.Latitude = -90.0;
            Settings.Longitude = 180.0;
            Assert.Throws<ArgumentOutOfRangeException>(() => Settings.Latitude = 90.5);
            Assert.Throws<ArgumentOutOfRangeException>(() => Settings.Longitude = -180.5);
            Assert.Equal(-90.0, Settings.Latitude);
            // After the rejected longitude there is no error for that property, so a failed set
            // leaves no error behind.
            Assert.Null(((System.ComponentModel.IDataErrorInfo)Settings)["Longitude"]);
        }

        [Fact]
        public void SettingsAreSavedAndLoadedBackWithTheInvariantCulture()
        {
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            try
            {
                // de-DE writes 42.35 as "42,35", so the round trip only works if Save and Load use
                // the invariant culture.
                Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
                Settings.Load();
                Settings.Latitude = 42.35;
                Settings.Longitude = -71.13;
                Settings.Zip = "02134";
                Settings.Description = "Allston";
                Settings.IgnoreAlerts = "wind, snow";
                Settings.ProxyPassword = "s3cret";
                Settings.Save();
                Assert.DoesNotContain("s3cret", File.ReadAllText(SettingsFile));
                string instanceId = Settings.InstanceId;

                Settings.Load();

                Assert.Equal(new object[] { 42.35, -71.13, "02134", "Allston", "wind, snow", "s3cret", instanceId },
                    new object[] { Settings.Latitude, Settings.Longitude, Settings.Zip, Settings.Description, Settings.IgnoreAlerts, Settings.ProxyPassword, Settings.InstanceId });
            }
            finally
            {
                // The culture is restored so that later tests on this thread parse numbers as
                // before.
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void BadStoredValuesFallBackAndAMissingFileGivesDefaults()
        {
            // Each stored field falls back on its own: an unparsable latitude and an out-of-range
            // longitude become 0.0, a zip with a letter becomes null, and the valid Description is
            // kept.
            File.WriteAllText(SettingsFile, "<Settings><Latitude>north</Latitude><Longitude>500</Longitude><Zip>12x45</Zip><Description>Home</Description></Settings>");
            Settings.Load();
            Assert.Equal(new object[] { 0.0, 0.0, null, "Home" }, new object[] { Settings.Latitude, Settings.Longitude, Settings.Zip, Settings.Description });

            File.Delete(SettingsFile);
            // With no file at all, the defaults apply and an instance id is still created.
            Settings.Load();
            Assert.Equal("My Forecast", Settings.Description);
            Assert.False(string.IsNullOrEmpty(Settings.InstanceId));
        }

        [Fact]
        public void TheLogIsWrittenOnlyWhenSwitchedOn()
        {
            // The log file is deleted first so that its absence shows nothing was written while
            // logging was off.
            File.Delete(Settings.LogPath);
            Settings.LogEnabled = false;
            Settings.LogMessage(LogSeverity.Information, "hidden");
            Assert.False(File.Exists(Settings.LogPath));

            Settings.LogEnabled = true;
            Settings.LogException(LogSeverity.Severe, "shown", new InvalidOperationException("boom"));
            // Logging is switched off again so that other facts sharing this singleton do not
            // write to the log.
            Settings.LogEnabled = false;
            // Entries take the form severity, message, then the exception's type and message, each
            // part separated by ": ".
            Assert.Contains("Severe: shown: System.InvalidOperationException: boom", File.ReadAllText(Settings.LogPath));
        }
    }
}
