namespace CalneRia
{
    using System;
    using System.ComponentModel;

    /// <summary>
    /// A single forecast warning
    /// </summary>
    internal sealed class ForecastWarning : INotifyPropertyChanged
    {
        #region -- Private Members --

        /// <summary>
        /// The forecast warning text
        /// </summary>
        private string _warningText;

        /// <summary>
        /// Url for more information on the forecast warning
        /// </summary>
        private string _warningUrl;

        #endregion

        #region -- Public Properties --

        /// <summary>
        /// Gets or sets the forecast warning text
        /// </summary>
        public string WarningText
        {
            get
            {
                return _warningText;
            }

            set
            {
                // Raise the event only on a real change, so assigning the same text again does not
                // make bindings refresh. The comparison is ordinal, so a change of case still
                // counts.
                if (_warningText != value)
                {
                    _warningText = value;
                    this.NotifyPropertyChanged("WarningText");
                }
            }
        }

        /// <summary>
        /// Gets or sets the url for more information on the forecast warning
        /// </summary>
        public string WarningUrl
        {
            get
            {
                return _warningUrl;
            }

            set
            {
                if (_warningUrl != value)
                {
                    _warningUrl = value;
                    this.NotifyPropertyChanged("WarningUrl");
                }
            }
        }
        #endregion

        #region -- Public Events --

        /// <summary>
        /// Occurs when a property value changes
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region -- Private Methods --

        /// <summary>
        /// Notifies the property change.
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        private void NotifyPropertyChanged(string propertyName)
        {
            // An empty name would tell WPF listeners that every property changed, and null is
            // refused likewise; only the setters' literal names reach here.
            if (propertyName == null)
            {
                throw new ArgumentNullException("propertyName");
            }

            if (propertyName.Length == 0)
            {
                throw new ArgumentException("propertyName may not be empty");
            }

            // With no subscribers the event field is null and nothing is raised.
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion
    }
}
