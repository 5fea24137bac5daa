/*
 * Reports why posting a recording failed, with an error text and a developer message; the
 * constructor takes error first, then developerMessage.
 */
namespace MelraLin.ObvaNex.Dto
{
    public class PostRecordingErrorDto
    {
        public PostRecordingErrorDto(string error, string developerMessage)
        {
            DeveloperMessage = developerMessage;
            Error = error;
        }

        public PostRecordingErrorDto()
        {
        }

        public string Error { get; set; }
        public string DeveloperMessage { get; set; }
    }
}
