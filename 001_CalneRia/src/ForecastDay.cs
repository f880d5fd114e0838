/*
 * Acts as a bindable display model for one forecast day. Every property holds ready-to-show text
 * or an image, and each setter goes through Set. A binding therefore sees PropertyChanged only
 * when a value really differs; assigning a string with the same content again raises nothing.
 */
namespace CalneRia
{
    using System;
    using System.ComponentModel;
    using System.Windows.Media;

    /// <summary>
    /// One day of the 7-day forecast as the tray popup shows it
    /// </summary>
    internal sealed class ForecastDay : INotifyPropertyChanged
    {
        private string _chance;
        private string _dayDate;
        private string _dayName;
        private string _hiLo;
        private ImageSource _imageSource;
        private string _summary;

        /// <summary>
        /// Occurs when a property value changes
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        public string Chance
        {
            get { return _chance; }
            // The name string must match the property name, or bindings to this property will not
            // refresh.
            set { this.Set(ref _chance, value, "Chance"); }
        }

        public string DayDate
        {
            get { return _dayDate; }
            set { this.Set(ref _dayDate, value, "DayDate"); }
        }

        public string DayName
        {
            get { return _dayName; }
            set { this.Set(ref _dayName, value, "DayName"); }
        }

        public string HiLo
        {
            get { return _hiLo; }
            set { this.Set(ref _hiLo, value, "HiLo"); }
        }

        public ImageSource ImageSource
        {
            get { return _imageSource; }
            set { this.Set(ref _imageSource, value, "ImageSource"); }
        }

        public string Summary
        {
            get { return _summary; }
            set { this.Set(ref _summary, value, "Summary"); }
        }

        /// <summary>
        /// Stores the value and raises PropertyChanged only on a real change.
        /// </summary>
        private void Set<T>(ref T field, T value, string propertyName)
        {
            // The static Equals treats null and null as equal and compares strings by content. For
            // other types it falls back to the field value's own Equals.
            if (!Equals(field, value))
            {
                field = value;
                // When nothing has subscribed yet, the handler is null and no event is raised.
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
                }
            }
        }
    }
}
