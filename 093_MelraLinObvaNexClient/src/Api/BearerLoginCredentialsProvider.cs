/*
 * Holds a bearer token and its expiry, plus optional user name, password and external provider
 * details, as an online credentials provider. Token and expiry come from one of three constructors
 * and stay writable, while user name and password change only through SetUsernameAndPassword. Both
 * expiry checks compare ExpirationDate with the current UTC clock.
 */
using System;

namespace MelraLin.ObvaNex.Client.Api
{
    public class BearerLoginCredentialsProvider : IOnlineCredentialsProvider
    {
        public string UserName { get; private set; }
        public string Password { get; private set; }

        public string Token { get; set; }

        public DateTime ExpirationDate { get; set; }

        public bool IsTokenExpired
        {
            get
            {
                // A null or empty token counts as expired, and a set token counts as expired from
                // ten minutes before ExpirationDate, e.g. with expiry at 12:00 UTC a check at
                // 11:51 already returns true.
                return string.IsNullOrEmpty(Token)
                    ? true
                    : DateTime.UtcNow > ExpirationDate.AddMinutes(-10);
            }
        }

        public string Provider { get; set; }

        public string ProviderToken { get; set; }


        public BearerLoginCredentialsProvider(string token)
        {
            Token = token;
            ExpirationDate = DateTime.UtcNow.AddYears(1000);  // means it never expires
        }

        public BearerLoginCredentialsProvider(string token, DateTime expirationDate)
        {
            Token = token;
            ExpirationDate = expirationDate;
        }

        public BearerLoginCredentialsProvider(string token, DateTime expirationDate, string provider, string providerToken)
        {
            Token = token;
            ExpirationDate = expirationDate;

            Provider = provider;
            ProviderToken = providerToken;
        }

        public void SetUsernameAndPassword(string username, string password)
        {
            UserName = username;
            Password = password;
        }

        public void SetProviderInformation(string provider, string providerToken)
        {
            Provider = provider;
            ProviderToken = providerToken;
        }

        /// <summary>
        /// Positive while the expiry lies ahead and negative once it has passed; unlike
        /// IsTokenExpired it applies no ten-minute margin.
        /// </summary>
        public double GetExpirationInSeconds()
        {
            return ExpirationDate.Subtract(DateTime.UtcNow).TotalSeconds;
        }
    }
}
