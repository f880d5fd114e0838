/*
 * Round-trips text through Windows DPAPI for the current user: encryption protects the UTF-16
 * bytes and Base64-encodes them, and decryption undoes each step in reverse. Both sides must use
 * the same user account and product name.
 */
using System;

using System.Security.Cryptography;
using System.Text;

namespace Renterix.Utils
{
	public static class RenterixCrypto
	{
		public static string EncryptString(string toEncrypt, string productName)
		{
			if (toEncrypt == null)
			{
				return null;
			}

			byte[] protectData = System.Text.Encoding.Unicode.GetBytes(toEncrypt);

			// A null or empty product name passes no entropy, so either one decrypts what the
			// other encrypted.
			byte[] protectedData = ProtectedData.Protect(
				protectData,
				String.IsNullOrEmpty(productName) ? null : Encoding.Unicode.GetBytes(productName),
				DataProtectionScope.CurrentUser);

			return Convert.ToBase64String(protectedData, Base64FormattingOptions.InsertLineBreaks);
		}

		public static string DecryptString(string toDecrypt, string productName)
		{
			if (toDecrypt == null)
			{
				return null;
			}

			// FromBase64String skips the line breaks that EncryptString inserts, so its output
			// parses as is.
			byte[] toDecryptArray = Convert.FromBase64String(toDecrypt);

			byte[] originalData = ProtectedData.Unprotect(
				toDecryptArray,
				String.IsNullOrEmpty(productName) ? null : Encoding.Unicode.GetBytes(productName),
				DataProtectionScope.CurrentUser);

			return System.Text.Encoding.Unicode.GetString(originalData);
		}
	}
}
