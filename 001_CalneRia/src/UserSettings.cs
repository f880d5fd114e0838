/*
 * Holds the application's location settings (latitude, longitude, zip, description and an
 * ignore-alerts string) as one shared instance built on RenterixSettingsBase. Every property
 * getter and setter takes SettingsLock: a setter validates first, swaps the field under the lock,
 * and raises a change notification after the lock is released, but only when the value actually
 * differs. Loading arrives one XML element at a time through LoadFromXmlElement, which falls back
 * to a default whenever a stored value is rejected. Saving writes the fields directly.
 * ResetSettings runs in the constructor, so the fields hold defaults before any load.
 */
namespace CalneRia
{
    using System;
    using System.Globalization;
    using System.Text.RegularExpressions;
    using Renterix.Utils;
    using CalneRia.Properties;

    /// <summary>
    /// Application settings
    /// </summary>
    internal sealed class UserSettings : RenterixSettingsBase
    {
        #region -- Private Members --

        /// <summary>
        /// The settings singleton instance
        /// </summary>
        private static UserSettings _settings = new UserSettings();

        /// <summary>
        /// Regex for the Zip property
        /// </summary>
        private Regex _numericRegex;

        /// <summary>
        /// Each backing field is paired with a constant. That one name serves as the XML element
        /// name, the property-change name and the key that ValidateProperty switches on, so
        /// renaming one changes all three.
        /// </summary>
        private double _longitude;
        private const string ElementLongitude = "Longitude";
        private double _latitude;
        private const string ElementLatitude = "Latitude";

        private string _zip;
        private const string ElementZip = "Zip";
        private string _description;
        private const string ElementDescription = "Description";
        private string _ignoreAlerts;
        private const string ElementIgnoreAlerts = "IgnoreAlerts";

        #endregion

        #region -- Constructor --

        /// <summary>
        /// Prevents a default instance of the <see cref="UserSettings"/> class from being created.
        /// </summary>
        private UserSettings()
            : base("Renterix Weather")
        {
            // ResetSettings writes the backing fields without touching the regex, so running it
            // before the regex is created is harmless.
            this.ResetSettings();
            // Used only by the Zip setter. Together with the five-character limit there: "02134"
            // is accepted, "2134a" fails the content check and "123456" fails the length check.
            this._numericRegex = new Regex("^[0-9]+$", RegexOptions.Compiled|RegexOptions.Singleline);
        }
        #endregion

        #region -- Public Properties --

        /// <summary>
        /// This property has no validation, so any string, including null, is stored as given.
        /// </summary>
        public string IgnoreAlerts
        {
            get
            {
                lock (SettingsLock)
                {
                    return this._ignoreAlerts;
                }
            }

            set
            {
                // The flag carries the decision out of the lock, so PropertyChanged handlers never
                // run while SettingsLock is held and can read other settings freely.
                bool notify = false;
                lock (SettingsLock)
                {
                    if (this._ignoreAlerts != value)
                    {
                        notify = true;
                        this._ignoreAlerts = value;
                    }
                }

                if(notify)
                {
                    this.NotifyPropertyChanged(ElementIgnoreAlerts);
                }
            }
        }

        /// <summary>
        /// Gets or setsthe forecast description
        /// </summary>
        public string Description
        {
            get
            {
                lock (this.SettingsLock)
                {
                    return this._description;
                }
            }

            set
            {
                bool notify = false;
                lock (this.SettingsLock)
                {
                    if (this._description != value)
                    {
                        notify = true;
                        this._description = value;
                    }
                }

                if (notify)
                {
                    this.NotifyPropertyChanged(ElementDescription);
                }
            }
        }

        /// <summary>
        /// Gets or sets the US zip code
        /// </summary>
        public string Zip
        {
            get
            {
                lock (this.SettingsLock)
                {
                    return this._zip;
                }
            }

            set
            {
                bool notify = false;
                // Null or empty skips both checks, so the zip can be cleared. Validation happens
                // before locking, so a rejected value throws without changing the field or
                // notifying anyone.
                if (!string.IsNullOrEmpty(value))
                {
                    if (value.Length > 5)
                    {
                        throw new ArgumentException(Resources.UserSettings_ErrorZipLength);
                    }

                    if (!this._numericRegex.IsMatch(value))
                    {
                        throw new ArgumentException(Resources.UserSettings_ErrorZipContent);
                    }
                }

                lock (this.SettingsLock)
                {
                    if (this._zip != value)
                    {
                        notify = true;
                        this._zip = value;
                    }
                }

                if (notify)
                {
                    this.NotifyPropertyChanged(ElementZip);
                }
            }
        }

        /// <summary>
        /// Gets or sets the location longitude
        /// </summary>
        public double Longitude
        {
            get
            {
                lock (this.SettingsLock)
                {
                    return this._longitude;
                }
            }

            set
            {
                bool notify = false;
                // The bounds are inclusive. -180.0 and 180.0 are stored, while 180.0001 throws and
                // leaves the old value in place.
                if ((value < -180.0) || (value > 180.0))
                {
                    throw new ArgumentOutOfRangeException("value", Resources.UserSettings_ErrorLongitude);
                }

                lock (this.SettingsLock)
                {
                    // Assigning the current value again is a no-op and raises no notification.
                    if (this._longitude != value)
                    {
                        notify = true;
                        this._longitude = value;
                    }
                }

                if (notify)
                {
                    this.NotifyPropertyChanged(ElementLongitude);
                }
            }
        }

        /// <summary>
        /// Gets or sets the location latitude
        /// </summary>
        public double Latitude
        {
            get
            {
                lock (this.SettingsLock)
                {
                    return this._latitude;
                }
            }

            set
            {
                bool notify = false;
                // The same inclusive rule as Longitude: 90.0 is accepted and 90.5 throws.
                if ((value < -90.0) || (value > 90.0))
                {
                    throw new ArgumentOutOfRangeException("value", Resources.UserSettings_ErrorLatitude);
                }

                lock (this.SettingsLock)
                {
                    if (this._latitude != value)
                    {
                        notify = true;
                        this._latitude = value;
                    }
                }

                if (notify)
                {
                    this.NotifyPropertyChanged(ElementLatitude);
                }
            }
        }

        /// <summary>
        /// Gets the settings singleton
        /// </summary>
        public static UserSettings Settings
        {
            // The instance is created once by the static field initializer, so every caller shares
            // the same object and lock.
            get { return _settings; }
        }

        #endregion

        #region -- Public Methods --

        /// <summary>
        /// Validates the given property
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        /// <returns>null if successful, an error string on failure</returns>
        protected override string ValidateProperty(string propertyName)
        {
            // Names other than Latitude and Longitude fall through and return null. Zip is checked
            // only in its setter.
            string errorString = null;
            switch (propertyName)
            {
                case ElementLongitude:
                    {
                        if ((this.Longitude < -180.0) || (this.Longitude > 180.0))
                        {
                            errorString = Resources.UserSettings_ErrorLongitude;
                        }
                    }
                    break;

                case ElementLatitude:
                    {
                        if ((this.Latitude < -90.0) || (this.Latitude > 90.0))
                        {
                            errorString = Resources.UserSettings_ErrorLatitude;
                        }
                    }
                    break;
            }

            return errorString;
        }

        /// <summary>
        /// Loads a property value
        /// </summary>
        /// <param name="name">The element name</param>
        /// <param name="value">The element value</param>
        protected override void LoadFromXmlElement(string name, string value)
        {
            // The base class gets each element first. Names not matched below fall through the
            // switch and are ignored here.
            base.LoadFromXmlElement(name, value);

            switch (name)
            {
                case ElementLatitude:
                    {
                        try
                        {
                            // The value is parsed with the invariant culture and then passed
                            // through the range-checking setter. "47.6062" stores 47.6062.
                            // "47,6062" is read with the comma as a thousands separator, giving
                            // 476062; that is out of range, so the catch stores 0.0. A null value
                            // converts to 0.0.
                            this.Latitude = Convert.ToDouble(value, CultureInfo.InvariantCulture);
                        }
                        catch
                        {
                            this.Latitude = 0.0;
                        }
                    }
                    break;

                case ElementLongitude:
                    {
                        try
                        {
                            this.Longitude = Convert.ToDouble(value, CultureInfo.InvariantCulture);
                        }
                        catch
                        {
                            this.Longitude = 0.0;
                        }
                    }
                    break;

                case ElementZip:
                    {
                        try
                        {
                            // A stored value such as "98101-1234" fails the length check, and the
                            // catch leaves the zip null rather than failing the whole load.
                            this.Zip = value;
                        }
                        catch
                        {
                            this.Zip = null;
                        }
                    }
                    break;

                case ElementIgnoreAlerts:
                    {
                        try
                        {
                            this.IgnoreAlerts = value;
                        }
                        catch
                        {
                            this.IgnoreAlerts = null;
                        }
                    }
                    break;

                case ElementDescription:
                    {
                            // The description is stored exactly as read, with no checks.
                            this.Description = value;
                    }
                    break;
            }
        }

        /// <summary>
        /// Writes all properties
        /// </summary>
        /// <param name="writer">The output XmlWriter</param>
        protected override void SaveToXmlWriter(System.Xml.XmlWriter writer)
        {
            // The base class writes its own elements first, keeping the same order that loading
            // sees.
            base.SaveToXmlWriter(writer);

            writer.WriteStartElement(ElementLatitude);
            // The fields are read directly, without SettingsLock. The invariant-culture format
            // matches the parsing in LoadFromXmlElement, so values round-trip.
            writer.WriteString(this._latitude.ToString(CultureInfo.InvariantCulture));
            writer.WriteEndElement();

            writer.WriteStartElement(ElementLongitude);
            writer.WriteString(this._longitude.ToString(CultureInfo.InvariantCulture));
            writer.WriteEndElement();

            // Latitude and longitude are always written, even at 0.0. Each string element is
            // written only when it is non-empty, so a null or empty value leaves no element in the
            // file.
            if (!string.IsNullOrEmpty(this._zip))
            {
                writer.WriteStartElement(ElementZip);
                writer.WriteString(this._zip);
                writer.WriteEndElement();
            }

            if (!string.IsNullOrEmpty(this._description))
            {
                writer.WriteStartElement(ElementDescription);
                writer.WriteString(this._description);
                writer.WriteEndElement();
            }

            if (!string.IsNullOrEmpty(this._ignoreAlerts))
            {
                writer.WriteStartElement(ElementIgnoreAlerts);
                writer.WriteString(this._ignoreAlerts);
                writer.WriteEndElement();
            }
        }

        /// <summary>
        /// Resets all properties to default values
        /// </summary>
        public override void ResetSettings()
        {
            base.ResetSettings();

            // Fields are set directly, so resetting raises no PropertyChanged events and skips the
            // setters' validation. The defaults are coordinates 0,0, the description "My
            // Forecast", and a null zip and ignore-alerts value.
            this._longitude = 0.0;
            this._latitude = 0.0;
            this._description = "My Forecast";
            this._zip = null;
            this._ignoreAlerts = null;
        }
        #endregion
    }
}
