using System;
using System.Collections;
using System.Linq;
using System.Xml;

namespace CalneRia
{
	/// <summary>
	/// The defaults of a first run, and the reading of the file that Save writes
	/// </summary>
	public partial class UserSettings
	{
		/// <summary>
		/// No zips, unregistered, and the trial starting today
		/// </summary>
		public UserSettings()
		{
			zips = new ArrayList();
			userEmail = "";
			userKey = 0;
			installDate = DateTime.Now;
			currentZip = 0;
		}

		/// <summary>
		/// Reads the settings XML written by Save; an element that is missing keeps its value
		/// </summary>
		internal void ParseXML(string xml)
		{
			XmlDocument doc = new XmlDocument();
			doc.LoadXml(xml);
			XmlElement root = doc.DocumentElement;

			foreach (XmlElement element in root.ChildNodes.OfType<XmlElement>())
			{
				switch (element.Name)
				{
					case "userEmail":
						userEmail = element.GetAttribute("setting");
						break;
					case "userKey":
						userKey = Convert.ToInt32(element.GetAttribute("setting"));
						break;
					case "installDate":
						installDate = new DateTime(Convert.ToInt32(element.GetAttribute("year")),
							Convert.ToInt32(element.GetAttribute("month")), Convert.ToInt32(element.GetAttribute("day")));
						break;
					case "currentZip":
						currentZip = Convert.ToInt32(element.GetAttribute("setting"));
						break;
					case "zipcodes":
						zips = new ArrayList();
						foreach (XmlElement z in element.GetElementsByTagName("zipcode"))
						{
							zips.Add(new ZipCode(Convert.ToInt32(z.GetAttribute("zip")), z.GetAttribute("city"), z.GetAttribute("state"),
								Convert.ToDouble(z.GetAttribute("latitude")), Convert.ToDouble(z.GetAttribute("longitude"))));
						}
						break;
				}
			}
		}
	}
}
