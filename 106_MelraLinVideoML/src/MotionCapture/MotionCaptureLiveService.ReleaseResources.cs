namespace MelraLin.Video.ML.MotionCapture;

public sealed partial class MotionCaptureLiveService{

    /// <summary>
    /// Frees what this service owns once no frame is in flight: the decoder, the person pose detector it was created
    /// with, the subjects and its share of the scheduler (last, as this may run on that scheduler).
    /// </summary>
    private void ReleaseResources(){
        _decoder?.Dispose();
        _decoder = null;
        _personPoseService.Dispose();

        _disposeSignal.Dispose();
        _isLoadingSubject.Dispose();
        _isPersonDetectedSubject.Dispose();
        _initializationErrorSubject.Dispose();

        _scheduler.Dispose();
    }
}
