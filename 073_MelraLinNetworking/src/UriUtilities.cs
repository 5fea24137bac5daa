/*
 * Splits a query string into a dictionary of unescaped names and values.
 */
using System;
using System.Collections.Generic;

namespace MelraLin.Networking;

public static class UriUtilities
{
    public static Dictionary<string, string> ParseQueryString(string requestQueryString)
    {
        var rc = new Dictionary<string, string>();

        // Splitting on '?' as well as '&' accepts input with or without its leading '?'.
        var chArray = new[] { '&', '?' };

        foreach (var vp in requestQueryString.Split(chArray))
        {
            if (string.IsNullOrEmpty(vp))
            {
                continue;
            }

            var index = vp.IndexOf('=');

            if (index < 0)
            {
                // Parts without '=' are dropped.
                continue;
            }

            // The split is at the first '=', so "a=b=c" maps a to "b=c". A repeated name keeps its
            // last value.
            rc[Uri.UnescapeDataString(vp.AsSpan(0, index))] = Uri.UnescapeDataString(vp.AsSpan(index + 1));
        }

        return rc;
    }
}
