/*
 * Lists the outcomes an API call can report, from no status to specific error kinds.
 */
namespace MelraLin.ObvaNex.Client.Api
{
    public enum ApiResponseStatus
    {
        None,
        Success,
        Error,
        TimedOut,
        Canceled,
        Redirected,
        Conflict,
        Error_CouldNotConnect,
        Error_NotFound
    };

}
