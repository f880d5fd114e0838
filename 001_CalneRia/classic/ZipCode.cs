namespace CalneRia
{
	/// <summary>
	/// A US zip code with its place and coordinates
	/// </summary>
	public class ZipCode
	{
		public ZipCode(int zip, string city, string state, double latitude, double longitude)
		{
			Zip = zip;
			City = city;
			State = state;
			Latitude = latitude;
			Longitude = longitude;
		}

		public int Zip { get; set; }

		public string City { get; set; }

		public string State { get; set; }

		public double Latitude { get; set; }

		public double Longitude { get; set; }

		/// <summary>
		/// "02134 Allston, MA": the zip padded to five digits, then the place
		/// </summary>
		public override string ToString()
		{
			return Zip.ToString("00000") + " " + City + ", " + State;
		}
	}
}
