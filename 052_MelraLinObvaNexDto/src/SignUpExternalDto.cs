/*
 * Sign-up data for an account linked to an outside login provider, which identifies the user by
 * Provider and ProviderUserId.
 */
namespace MelraLin.ObvaNex.Dto
{
	public class SignUpExternalDto
	{
		public SignUpExternalDto() { }

        /// <summary>
        /// Gender and ProfilePictureUrl are optional and default to null; Password is never set
        /// here and stays null unless assigned.
        /// </summary>
        public SignUpExternalDto(string firstName, string lastName, string email, string provider, string providerUserId, string providerUserName, string gender = null, string profilePictureUrl = null)
		{
            this.FirstName = firstName;
            this.LastName = lastName;
            this.Email = email;
            
            this.Provider = provider;
            this.ProviderUserId = providerUserId;
            
            this.Gender = gender;
            this.ProviderUserName = providerUserName;
            
            this.ProfilePictureUrl = profilePictureUrl;
        }

		public string FirstName { get; set; }
        
		public string LastName { get; set; }
		
		public string Email { get; set; }

		public string Provider { get; set; }
		
		public string ProviderUserId { get; set; }

		public string ProfilePictureUrl { get; set; }

		public string ProviderUserName { get; set; }

		/// <summary>
		/// Gender is free text here, unlike the Gender enum used by UserProfileDto.
		/// </summary>
		public string Gender { get; set; }

		public string Password { get; set; }
	}
}
