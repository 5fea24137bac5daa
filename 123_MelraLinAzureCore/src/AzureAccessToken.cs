/*
 * Holds an access token response with its type, scope and lifetime. ExpiresInWrapper converts
 * between the integer seconds field and a TimeSpan, and the full constructor sets expiry through
 * it.
 */
using System;

namespace MelraLin.Azure.Core
{
	
	public class AzureAccessToken
	{
		public string access_token;
		public Uri token_type;
		/// <summary>
		/// Expires in seconds
		/// </summary>
		public int expires_in;
		public string scope;
		
		public TimeSpan ExpiresInWrapper
		{
			get { return TimeSpan.FromSeconds(expires_in); }
			// Convert.ToInt32 rounds fractional seconds half to even, so 2.5 becomes 2, and it
			// throws OverflowException beyond the int range.
			set { expires_in = Convert.ToInt32(value.TotalSeconds); }
		}
		
		public AzureAccessToken()
		{
		}
		
		public AzureAccessToken(string accessToken, Uri tokenType, TimeSpan expiresIn, string scope)
		{
			this.access_token = accessToken;
			this.token_type = tokenType;
			this.ExpiresInWrapper = expiresIn;
			this.scope = scope;
		}
	}
}
