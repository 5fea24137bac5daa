/*
 * Bundles the capture-state control service and the please-wait model so they can be passed as one
 * object. Both are stored as given, without null checks.
 */
using TelnoRen.Model.Interfaces;

namespace TelnoRen.Model.Collect
{
    public class CalibrationInput
    {
        public CalibrationInput(IControlCaptureStateService controlCaptureStateService,
            IPleaseWaitModel pleaseWaitModel)
        {
            ControlcaptureStateService = controlCaptureStateService;
            PleaseWaitModel = pleaseWaitModel;
        }

        public IControlCaptureStateService ControlcaptureStateService { get; }
        public IPleaseWaitModel PleaseWaitModel { get; }
    }
}
