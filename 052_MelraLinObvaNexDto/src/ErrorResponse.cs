/*
 * A failure result with public fields; Success is false both by default and in the message
 * constructor.
 */
namespace MelraLin.ObvaNex.Dto
{
    public class ErrorResponse
    {
        public bool Success;
        public string Error;

        public ErrorResponse()
        {
        }

        public ErrorResponse(string error)
        {
            Success = false;
            Error = error;
        }
    }
}
