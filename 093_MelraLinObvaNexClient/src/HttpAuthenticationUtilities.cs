/*
 * Builds the Base64 value used for HTTP Basic authentication from a credentials provider's user
 * name and password.
 */
using System;
using System.Text;


namespace MelraLin.ObvaNex.Client
{
    public static class HttpAuthenticationUtilities
    {
        public static string GetBase64BasicAuth(IOnlineCredentialsProvider credentialsProvider, Encoding encoding = null)
        {
            return Convert.ToBase64String(GetBasicAuth(credentialsProvider, encoding));
        }

        private static byte[] GetBasicAuth(IOnlineCredentialsProvider credentialsProvider, Encoding encoding)
        {
            // With no encoding given UTF-8 is used, so user "a" and password "b" become the bytes
            // of "a:b", which encode to "YTpi".
            encoding = encoding ?? Encoding.UTF8;
            return encoding.GetBytes(credentialsProvider.UserName + ":" + credentialsProvider.Password);
        }
    }
}
