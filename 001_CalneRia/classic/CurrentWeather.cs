namespace CalneRia
{
	/// <summary>
	/// The current conditions
	/// </summary>
	public class CurrentWeather
	{
		/// <summary>
		/// The tray text is "02134: " and this text, and NotifyIcon takes 63 characters
		/// </summary>
		private const int MaxTextLength = 56;

		private static readonly string[] Directions = { "N", "NE", "E", "SE", "S", "SW", "W", "NW" };

		public CurrentWeather()
		{
			Summary = "";
			IconPath = "";
		}

		public int Temp { get; set; }

		public int PrecipitationChance { get; set; }

		private int windSpeed;

		private string windDirection = "";

		public string Summary { get; set; }

		/// <summary>
		/// The icon's name in isolated storage
		/// </summary>
		public string IconPath { get; set; }

		/// <summary>
		/// Stores the speed in mph, rounded
		/// </summary>
		public void SetWindSpeedFromKnots(int knots)
		{
			windSpeed = (int)System.Math.Round(knots * 1.15077945);
		}

		/// <summary>
		/// One of eight compass points, each 45 degrees wide and centred on its direction
		/// </summary>
		public void SetWindDirectionFromDegrees(int degrees)
		{
			windDirection = Directions[(((int)System.Math.Round(degrees / 45.0)) % 8 + 8) % 8];
		}

		/// <summary>
		/// "38° 15% 12mph SW Partly Cloudy", cut to fit the tray text
		/// </summary>
		public override string ToString()
		{
			string text = Temp + "° " + PrecipitationChance + "% " + windSpeed + "mph " + windDirection + " " + Summary;
			return text.Length > MaxTextLength ? text.Substring(0, MaxTextLength) : text.TrimEnd();
		}
	}
}
