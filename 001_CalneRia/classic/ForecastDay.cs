using System;

namespace CalneRia
{
	/// <summary>
	/// One day of the 7-day forecast; Valid turns false when a value of the day could not be read
	/// </summary>
	public class ForecastDay
	{
		public ForecastDay()
		{
			Summary = "";
			IconPath = "";
			Valid = true;
		}

		public DateTime Day { get; set; }

		public int MaxTemp { get; set; }

		public int MinTemp { get; set; }

		public int PrecipitationChance { get; set; }

		public string Summary { get; set; }

		/// <summary>
		/// The icon's name in isolated storage
		/// </summary>
		public string IconPath { get; set; }

		public bool Valid { get; set; }
	}
}
