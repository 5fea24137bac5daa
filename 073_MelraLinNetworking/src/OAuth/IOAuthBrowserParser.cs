/*
 * Implementations supply the start Uri and answer each navigation through OnNavigating and
 * OnNavigated. Continue shares None's value in both enums, so the two compare equal.
 */
using System;

namespace MelraLin.Networking.OAuth
{
    public enum BrowserNavigatedAction
    {
        None,
        Close,
        Continue = None
    }

    public enum BrowserNavigationAction
    {
        None,
        Close,
        Cancel,
        Continue = None
    }

    public interface IOAuthBrowserParser
    {
        Uri Uri { get; }

        BrowserNavigatedAction OnNavigated(Uri uri);
        BrowserNavigationAction OnNavigating(Uri uri);
    }
}
