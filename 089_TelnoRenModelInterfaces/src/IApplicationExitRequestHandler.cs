/*
 * Answers an exit approval request with an ApplicationExitResponse.
 */
namespace TelnoRen.Model.Interfaces {
    public interface IApplicationExitRequestHandler {
        ApplicationExitResponse ApproveApplicationExitRequest();
    }
}
