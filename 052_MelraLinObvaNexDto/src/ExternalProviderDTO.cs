/*
 * Links a local user id to an account at an external sign-in provider, keeping the provider name,
 * the provider's user id and its user name. All four values are strings except the local UserId.
 */
namespace MelraLin.ObvaNex.Dto
{
    public class ExternalProviderDto
    {
        public ExternalProviderDto()
        {
        }

        public ExternalProviderDto(
            string provider, 
            string providerUserId, 
            int userId, 
            string providerUserName)
        {
            Provider = provider;
            ProviderUserId = providerUserId;
            UserId = userId;
            ProviderUserName = providerUserName;
        }

        public string Provider { get; set; }
        public string ProviderUserId { get; set; }
        public int UserId { get; set; }
        public string ProviderUserName { get; set; }
    }
}
