/*
 * Builds a new header set for a block blob upload on each call, with a fixed service version and
 * the current UTC date written as year-month-day.
 */
using System;
using System.Collections.Generic;

namespace MelraLin.ObvaNex.Client;

public static class AzureHeadersHelper
{
    public static Dictionary<string, string> CreateAzureHttpUploadHeaders()
    {
        return new Dictionary<string, string>
        {
            { "x-ms-version", "2019-02-02" },
            { "x-ms-date", DateTime.UtcNow.ToString("yyyy-MM-dd") },
            { "x-ms-blob-type", "BlockBlob" }
        };
    }
}
