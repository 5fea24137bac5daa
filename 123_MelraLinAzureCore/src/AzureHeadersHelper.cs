/*
 * Builds a new dictionary of three headers for a block blob upload on each call. The x-ms-date
 * value is today's UTC date only, with no time of day.
 */
using System;
using System.Collections.Generic;

namespace MelraLin.Azure.Core
{
	public static class AzureHeadersHelper
	{
		public static Dictionary<string, string> CreateAzureHttpUploadHeaders()
		{
			var headers = new Dictionary<string, string>();
			headers.Add("x-ms-version", "2012-02-12");
			headers.Add("x-ms-date", DateTime.UtcNow.ToString("yyyy-MM-dd"));
			headers.Add("x-ms-blob-type", "BlockBlob");
			return headers;
		}
	}
}
