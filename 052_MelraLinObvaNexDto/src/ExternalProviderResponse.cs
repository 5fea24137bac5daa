/*
 * Reports the outcome of linking a user to an external provider, with an error code and message
 * beside the identifiers.
 */
namespace MelraLin.ObvaNex.Dto
{
    public class ExternalProviderResponse
    {
        public ExternalProviderResponse()
        {
        }

        /// <summary>
        /// When omitted, ErrorCode becomes 0 and ErrorMessage an empty string, whereas the empty
        /// constructor leaves ErrorMessage null.
        /// </summary>
        public ExternalProviderResponse(
            string provider, 
            string providerUserId, 
            int userId, 
            int errorCode = 0,
            string errorMessage = "")
        {
            Provider = provider;
            ProviderUserId = providerUserId;
            UserId = userId;

            ErrorCode = errorCode;
            ErrorMessage = errorMessage;
        }

        public string Provider { get; set; }
        public string ProviderUserId { get; set; }
        public int UserId { get; set; }
        public int ErrorCode { get; set; }
        public string ErrorMessage { get; set; }
    }
}
