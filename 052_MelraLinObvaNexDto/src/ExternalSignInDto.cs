/*
 * Public fields carrying an external provider's token, email, provider name and key for sign-in.
 */
namespace MelraLin.ObvaNex.Dto
{
    public class ExternalSignInDto
    {
        public string AccessToken;
        public string Email;
        public string LoginProvider;
        public string ProviderKey;
    }
}
