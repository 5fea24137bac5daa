/*
 * Carries an API error code with optional details, and formats all three values into one readable
 * line.
 */
namespace MelraLin.ObvaNex.Dto
{
    public class ErrorDto
    {
        public string DeveloperMessage { get; set; }
        public ApiErrorCode ErrorCode { get; set; }
        public string MoreInfo { get; set; }

        public ErrorDto()
        {
        }

        /// <summary>
        /// Only the code is required; either message that is omitted stays null.
        /// </summary>
        public ErrorDto(ApiErrorCode errorCode, string moreInfo = null, string developerMessage = null)
        {
            DeveloperMessage = developerMessage;
            ErrorCode = errorCode;
            MoreInfo = moreInfo;
        }

        public override string ToString()
        {
            // Null messages come out as empty brackets, since string.Format writes null arguments
            // as empty text.
            return string.Format("Error code [{0}], developer message [{1}], more info [{2}]",
                ErrorCode, DeveloperMessage, MoreInfo);
        }
    }
}
