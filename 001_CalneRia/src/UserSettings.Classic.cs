/*
 * Keeps per-user settings in isolated storage as XML. Save writes the email, key, install date,
 * current zip index and zip list, and Load reads the file back and passes its text to ParseXML.
 * IsUserRegistered checks the stored key against a character-code sum. DisplayRegisterNag combines
 * that check with the install date to decide whether to nag once the trial days have passed.
 */
using System;
using System.IO.IsolatedStorage;
using System.Collections;
using System.IO;
using System.Xml;
using System.Text;

namespace CalneRia
{
	public partial class UserSettings
	{
		/// <summary>
		/// Trial length in whole days; DisplayRegisterNag compares against it with a strict
		/// greater-than.
		/// </summary>
		private static int TrialLength = 7;

		private ArrayList zips;
		private string userEmail;
		private int userKey;
		private System.DateTime installDate;
		private int currentZip;

		public string UserEmail
		{
			get {return userEmail;}
		}

		public ArrayList Zips
		{
			get {return zips;}
		}

		public int CurrentZip
		{
			get {return currentZip;}
			set {currentZip = value;}
		}

		public bool RegisterUser( string email, int key  )
		{
			// Lowercasing here makes the check case-insensitive for the email, since
			// IsUserRegistered sums the stored lowercase characters.
			userEmail = email.ToLower();
			userKey = key;
		
			return IsUserRegistered();
		}

		public bool IsUserRegistered()
		{
			string text = "CalneRia";
			int calcKey;

			bool registered = false;

			// The expected key is 1 plus the char codes of "CalneRia" plus those of the email; for
			// email "a", that is 1 + the text's sum + 97.
			calcKey = 1;

			// Zero or negative keys, and empty emails, are rejected before any summing.
			if( userKey <= 0 )
				return registered;

			if( userEmail.Length == 0 )
				return registered;

			for( int i = 0; i < text.Length; i++ )
			{
				calcKey += (int)text[i];
			}

			for( int i = 0; i < userEmail.Length; i++ )
			{
				calcKey += (int)userEmail[i];
			}

			if( calcKey == userKey )
				registered = true;

			return registered;
		}

		public bool DisplayRegisterNag()
		{
			bool display = false;

			if( !IsUserRegistered() )
			{
	
				System.DateTime today = System.DateTime.Now ;

				// ts.Days counts whole days only, so with TrialLength 7 the nag first shows once 8
				// full days have passed since install.
				System.TimeSpan ts = today - installDate;

				if( ts.Days > TrialLength )
					display = true;

			}

			return display;
		}

		public static UserSettings LoadSettings()
		{
			UserSettings settings = new UserSettings();
			settings.Load();

			return settings;
		}

		public void Load()
		{
			// Any failure, including a missing file, is swallowed, so the fields keep whatever
			// values they held before.
			try
			{

				IsolatedStorageFileStream stream =
					new IsolatedStorageFileStream( "CalneRia Settings.xml", FileMode.Open ) ;
				
				StreamReader sr = new StreamReader(stream);

				string xml = sr.ReadToEnd();

				sr.Close();
				stream.Close();

				ParseXML( xml );

			}
			catch
			{
			}
		}

		public void Save()
		{

			try
			{
				// FileMode.Create replaces any existing settings file.
				IsolatedStorageFileStream stream =
					new IsolatedStorageFileStream( "CalneRia Settings.xml", FileMode.Create ) ;

				UTF8Encoding encoding =
					new UTF8Encoding();

				XmlTextWriter writer =
					new XmlTextWriter( stream, encoding ) ;

				writer.Formatting = Formatting.Indented;

				writer.WriteStartDocument();

				writer.WriteStartElement( "calneriasettings" );

				writer.WriteStartElement( "userEmail" );
				writer.WriteAttributeString( "setting", userEmail );
				writer.WriteEndElement();

				writer.WriteStartElement( "userKey" );
				writer.WriteAttributeString( "setting", userKey.ToString() );
				writer.WriteEndElement();

				// Only year, month and day are written, so the time of day of the install is not
				// kept.
				writer.WriteStartElement( "installDate" );

				writer.WriteAttributeString( "year", installDate.Year.ToString() );
				writer.WriteAttributeString( "month", installDate.Month.ToString() );
				writer.WriteAttributeString( "day", installDate.Day.ToString() );

				writer.WriteEndElement();

				writer.WriteStartElement( "currentZip" );
				writer.WriteAttributeString( "setting", this.CurrentZip.ToString() );
				writer.WriteEndElement();

				writer.WriteStartElement( "zipcodes" );

				// Each list entry is cast to ZipCode; an entry of another type throws, and the
				// catch below drops the rest of the save.
				for( int i = 0; i < zips.Count; i++ )
				{
					ZipCode z =
						(ZipCode)this.zips[i];

					writer.WriteStartElement( "zipcode" );

					writer.WriteAttributeString( "zip", z.Zip.ToString() );
					writer.WriteAttributeString( "city", z.City );
					writer.WriteAttributeString( "state", z.State );
					writer.WriteAttributeString( "longitude", z.Longitude.ToString()  );
					writer.WriteAttributeString( "latitude", z.Latitude.ToString() );
					writer.WriteEndElement();
				}

				writer.WriteEndElement();

				writer.WriteEndElement();

				writer.WriteEndDocument();

				writer.Close();

				stream.Close();

				
			}
			catch
			{
			}
		}

	}
}
