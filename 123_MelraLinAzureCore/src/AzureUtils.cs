using System;

namespace MelraLin.Azure.Core
{
	public static class AzureUtils
	{
		/// <summary>
		/// Gets the safe start time, i.e. five minutes before now.
		/// Use for Sas access policies
		/// </summary>
		public static DateTime GetSafeStartTime()
		{
			// Backdating the start keeps a new policy from being not yet valid when clocks differ
			// slightly.
			return DateTime.UtcNow - TimeSpan.FromMinutes(5);
		}

		/// <summary>
		/// Checks if locator is expired with additional margin
		/// </summary>
		public static bool IsLocatorExpired(
			DateTime locatorExpirationDateTime, TimeSpan expirationMargin)
		{
			// Reports expired early. With expiry 12:05, now 12:00 and a 10 min margin, the result
			// is true.
			return locatorExpirationDateTime < DateTime.UtcNow + expirationMargin;
		}

		/// <summary>
		/// Checks if locator is expired with 10 minutes margin
		/// </summary>
		public static bool IsLocatorExpired(DateTime locatorExpirationDateTime)
		{
			return IsLocatorExpired(locatorExpirationDateTime, TimeSpan.FromMinutes(10));
		}

		/// <summary>
		/// Merges SAS URL to blob container with file name
		/// </summary>
		public static string GetSasUrlToFile(string fileName, string sasUrlToBlobContainer)
		{
			if (string.IsNullOrEmpty(fileName))
			{
				throw new ArgumentException("File name cannot be null or empty.", "fileName");
			}

			if (string.IsNullOrEmpty(sasUrlToBlobContainer))
			{
				throw new ArgumentException("Cannot be null or empty", "sasUrlToBlobContainer");
			}

			int queryStartIndex = sasUrlToBlobContainer.IndexOf("?", StringComparison.Ordinal);
			if (queryStartIndex == -1)
			{
				// No query part - append file name
				return sasUrlToBlobContainer + "/" + fileName;
			}
			else
			{
				// It has a query part (maybe access policy) - insert before it
				return sasUrlToBlobContainer.Insert(queryStartIndex, "/" + fileName);
			}
		}
	}
}
