/*
 * xUnit tests that drive CalneRia's Weather and UserSettings, reaching private members through
 * reflection: Call invokes a non-public method and Field reads a non-public field. SettingsFor
 * builds settings from an XML string so each test fixes its zip and install date, and UrlOf picks
 * the evidence that keys isolated storage. They cover a full forecast fetch, a settings save and
 * load, the trial nag, registration with a wrong key, and ParseForecast on bad or missing values.
 */
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.IO.IsolatedStorage;
using System.Reflection;
using System.Security.Policy;
using System.Threading;
using CalneRia;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The older weather program: its forecast download and parsing, settings and trial rules.
    /// </summary>
    [Collection("stand-in")]
    public class ClassicWeatherTests
    {
        /// <summary>
        /// {0} takes the body of the parameters element; the weather-conditions element carries a
        /// single summary.
        /// </summary>
        private const string DayXml = "<dwml><data><parameters>{0}<weather><weather-conditions weather-summary=\"Sunny\"/></weather></parameters></data></dwml>";

        public ClassicWeatherTests()
        {
            // xUnit builds a new instance for each test, so this reset runs before every test.
            StandIn.Reset();
        }

        private static object Call(object target, string method, params object[] args)
        {
            // Finds the method by name only, so a missing name ends in a NullReferenceException,
            // and an exception thrown inside surfaces wrapped in TargetInvocationException.
            return target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(target, args);
        }

        private static T Field<T>(object target, string name)
        {
            return (T)target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(target);
        }

        private static UserSettings SettingsFor(int currentZip, DateTime installDate)
        {
            var settings = new UserSettings();
            // Invariant culture keeps the numbers free of group separators; the zip 2134 reads
            // back as "02134 Allston, MA", as SettingsAreSavedAndLoadedBack shows.
            settings.ParseXML(string.Format(CultureInfo.InvariantCulture,
                "<calneriasettings><installDate year=\"{0}\" month=\"{1}\" day=\"{2}\" /><currentZip setting=\"{3}\" /><zipcodes>" +
                "<zipcode zip=\"2134\" city=\"Allston\" state=\"MA\" longitude=\"-71.13\" latitude=\"42.35\" /></zipcodes></calneriasettings>",
                installDate.Year, installDate.Month, installDate.Day, currentZip));
            return settings;
        }

        /// <summary>The identity that keys a program's isolated storage, as the program's own calls get it.</summary>
        private static Url UrlOf(Evidence evidence)
        {
            // Returns the first Url in the host evidence, or null when there is none.
            IEnumerator host = evidence.GetHostEnumerator();
            while (host.MoveNext())
                if (host.Current is Url)
                    return (Url)host.Current;
            return null;
        }

        [Fact]
        public void TheForecastAndCurrentConditionsAreFetchedAndParsed()
        {
            using (var weather = new Weather())
            {
                // The private settings field is replaced so that DoForecast works with zip 2134.
                typeof(Weather).GetField("settings", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(weather, SettingsFor(2134, DateTime.Now));
                // An empty cache file, as a failed download leaves, is fetched again; the
                // coordinates go out with a dot on a system whose culture writes a comma.
                IsolatedStorageFile store = IsolatedStorageFile.GetStore(IsolatedStorageScope.User | IsolatedStorageScope.Domain | IsolatedStorageScope.Assembly,
                    UrlOf(AppDomain.CurrentDomain.Evidence), UrlOf(typeof(Weather).Assembly.Evidence));
                new IsolatedStorageFileStream("ra60.png", FileMode.Create, store).Close();
                CultureInfo culture = Thread.CurrentThread.CurrentCulture;
                // de-DE formats decimals with a comma; the finally puts the thread's culture back
                // even when DoForecast throws.
                Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
                try
                {
                    Call(weather, "DoForecast");
                }
                finally
                {
                    Thread.CurrentThread.CurrentCulture = culture;
                }

                Assert.True(Field<bool>(weather, "forecastGood"));
                ForecastDay[] days = Field<ForecastDay[]>(weather, "forecastDays");
                Assert.Equal(new[] { 41, 44, 39, 36, 40, 45, 47 }, Array.ConvertAll(days, d => d.MaxTemp));
                Assert.Equal(new[] { 30, 33, 28, 25, 29, 34, 36 }, Array.ConvertAll(days, d => d.MinTemp));
                Assert.Equal(new[] { 10, 60, 30, 5, 20, 50, 0 }, Array.ConvertAll(days, d => d.PrecipitationChance));
                Assert.Equal("Rain Likely", days[1].Summary);
                // Day 1's icon name matches the empty file made above, and the non-zero length
                // below shows that the file was downloaded again.
                Assert.Equal("ra60.png", days[1].IconPath);
                using (var cached = new IsolatedStorageFileStream("ra60.png", FileMode.Open, store))
                    Assert.True(cached.Length > 0);
                CurrentWeather current = Field<CurrentWeather>(weather, "currentWeather");
                Assert.Equal("38° 15% 12mph SW Partly Cloudy", current.ToString());
                Assert.Equal("sct.png", current.IconPath);
            }
        }

        [Fact]
        public void SettingsAreSavedAndLoadedBack()
        {
            UserSettings settings = SettingsFor(2134, new DateTime(2026, 12, 1));
            // Zips holds plain objects, hence the ZipCode cast below; the new zip follows the
            // parsed one, giving it index 1.
            settings.Zips.Add(new ZipCode(80202, "Denver", "CO", 39.75, -104.99));
            settings.CurrentZip = 80202;
            settings.Save();

            // A separate load of what Save wrote, so the assertions check the round trip and not
            // the object in memory.
            UserSettings loaded = UserSettings.LoadSettings();

            Assert.Equal(80202, loaded.CurrentZip);
            Assert.Equal(new[] { "02134 Allston, MA", "80202 Denver, CO" }, Array.ConvertAll(loaded.Zips.ToArray(), z => z.ToString()));
            Assert.Equal(-104.99, ((ZipCode)loaded.Zips[1]).Longitude);
            Assert.False(loaded.IsUserRegistered());
        }

        [Fact]
        public void TheTrialNagComesAfterSevenDays()
        {
            // No nag at seven days after install and a nag at nine, so the cut-off lies after day
            // seven and no later than day nine; settings without an install date show none.
            Assert.False(SettingsFor(0, DateTime.Now.AddDays(-7)).DisplayRegisterNag());
            Assert.True(SettingsFor(0, DateTime.Now.AddDays(-9)).DisplayRegisterNag());
            Assert.False(new UserSettings().DisplayRegisterNag());
        }

        [Fact]
        public void AWrongKeyDoesNotRegister()
        {
            UserSettings settings = new UserSettings();
            // The e-mail is stored lower-cased even though the key is rejected.
            Assert.False(settings.RegisterUser("Me@Example.com", 12345));
            Assert.False(settings.IsUserRegistered());
            Assert.Equal("me@example.com", settings.UserEmail);
        }

        [Fact]
        public void ABadValueMarksOnlyItsDayInvalid()
        {
            using (var weather = new Weather())
            {
                string xml = string.Format(DayXml, "<temperature type=\"maximum\"><value>50</value><value>warm</value></temperature>" +
                    "<probability-of-precipitation><value>10</value><value>20</value><value>30</value></probability-of-precipitation>");

                // ParseForecast still succeeds when one value is bad; only that day loses Valid.
                Assert.True((bool)Call(weather, "ParseForecast", xml));

                ForecastDay[] days = Field<ForecastDay[]>(weather, "forecastDays");
                Assert.True(days[0].Valid);
                Assert.False(days[1].Valid);
                // Precipitation values go two per day: with 10, 20, 30, day 0 takes the first and
                // day 1 the third.
                Assert.Equal(new[] { 10, 30 }, new[] { days[0].PrecipitationChance, days[1].PrecipitationChance });
            }
        }

        [Fact]
        public void WithoutAPrecipitationSeriesTheForecastFails()
        {
            using (var weather = new Weather())
            {
                string xml = string.Format(DayXml, "<temperature type=\"maximum\"><value>50</value></temperature>");
                // A maximum series alone is not enough; without a precipitation series the whole
                // parse fails.
                Assert.False((bool)Call(weather, "ParseForecast", xml));
            }
        }
    }
}
