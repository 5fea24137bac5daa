/*
 * Stores the app credentials, the user credentials and the application name, and throws
 * ArgumentNullException if any of them is null. It also declares the scopes to request and a
 * struct that holds a user's name, email and picture URI.
 */
using System;
using System.Collections.Generic;

namespace MelraLin.Networking.Facebook
{
    public class FacebookProfileService
    {
        private readonly string _applicationName;
        private readonly IFacebookOAuthCredentialsApp _credentialsApp;
        private readonly IFacebookOAuthCredentialsUser _credentialsUser;

        public FacebookProfileService(IFacebookOAuthCredentialsApp credentialsApp, IFacebookOAuthCredentialsUser credentialsUser, string applicationName)
        {
            _credentialsApp = credentialsApp ?? throw new ArgumentNullException(nameof(credentialsApp));
            _credentialsUser = credentialsUser ?? throw new ArgumentNullException(nameof(credentialsUser));
            _applicationName = applicationName ?? throw new ArgumentNullException(nameof(applicationName));
        }

        /// <summary>
        /// An iterator, so each enumeration yields the same two scopes again in the same order.
        /// </summary>
        public static IEnumerable<string> NeededScopes
        {
            get
            {
                yield return "profile";
                yield return "email";
            }
        }

        /// <summary>
        /// Mutable value type, so assigning or returning it copies all three properties.
        /// </summary>
        public struct FacebookUserInfo
        {
            public string Name { get; set; }
            public string Email { get; set; }
            public Uri ImageUri { get; set; }
        }
    }
}
