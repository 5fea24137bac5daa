/*
 * Drives a browser-based Facebook login that returns the token directly. The constructor builds
 * the dialog URI with response_type=token, popup display and a fixed success redirect.
 * OnNavigating cancels loads whose local path is /r.php. OnNavigated looks for access_token in the
 * URI fragment, stores it in AccessToken and tells the browser to close; other pages get None.
 */
using System;
using System.Text.RegularExpressions;
using MelraLin.Networking.OAuth;
using Flurl;

namespace MelraLin.Networking.Facebook
{
    public class OAuthBrowserParserFacebook : IOAuthBrowserParser
    {
        private readonly IFacebookOAuthCredentialsApp _credentials;

        public OAuthBrowserParserFacebook(IFacebookOAuthCredentialsApp credentials)
        {
            _credentials = credentials;

            AppID = "YOUR_FACEBOOK_APP_ID";

            // Requests the email and user_birthday scopes; the redirect_uri here matches the
            // Redirect value set below.
            var queryString = String.Format("https://www.facebook.com/dialog/oauth?client_id={0}&scope={1}&display=popup&redirect_uri=http://www.facebook.com/connect/login_success.html&response_type=token", AppID, "email,user_birthday");

            Uri = new Uri(queryString, UriKind.Absolute);

            Redirect = "http://www.facebook.com/connect/login_success.html";

        }

        public string AppID { get; private set; }
        public string AccessToken { get; private set; }

        public Uri Uri { get; private set; }
        public string AuthCode { get; set; }
        public string Redirect { get; set; }

        public BrowserNavigatedAction OnNavigated(Uri uri)
        {
            var fragment = uri.Fragment;

            // Uri.Fragment keeps its leading '#' when a fragment exists and is empty otherwise, so
            // an empty fragment fails both tests and returns None.
            if (fragment.Contains("access_token") && fragment.Contains("#"))
            {
                // Only the first '#' becomes '?', so Flurl parses the fragment as a query:
                // "#access_token=abc&expires_in=60" becomes "?access_token=abc&expires_in=60",
                // giving AccessToken "abc".
                fragment = new Regex("#").Replace(fragment, "?", 1);
                var accessTokenUri = Url.ParseQueryParams(fragment);
                AccessToken = accessTokenUri.FirstOrDefault("access_token").ToString();

                return BrowserNavigatedAction.Close;
            }

            return BrowserNavigatedAction.None;
        }

        public BrowserNavigationAction OnNavigating(Uri uri)
        {
            // Matches only the path component, so a /r.php load on any host with any query is
            // cancelled.
            if (uri.LocalPath == "/r.php")
            {
                return BrowserNavigationAction.Cancel;
            }

            return BrowserNavigationAction.None;
        }

    }
}
