// Stand-in for KineticCore: the codes the analysis model returns per activity. The stand-in has no
// detection engine, so its model always answers AnalysisNotAvailable (nothing detected). Where callers
// use two names for success, the second is an alias.
namespace KineticCore.Models.Detections
{
    public enum SwingAnalysisResultCodes
    {
        Success = 0,
        AnalysisNotAvailable = 1,
        AnalysisSuccessful = Success,
    }

    public enum JumpAnalysisResultCodes
    {
        None = 0,
        AnalysisNotAvailable = 1,
        AnalysisSuccessful = None,
    }

    public enum ImtpAnalysisResultCodes
    {
        SUCCESS = 0,
        AnalysisNotAvailable = 1,
    }

    public enum RepeatedHopsAnalysisResultCodes
    {
        Complete = 0,
        AnalysisNotAvailable = 1,
    }

    public enum StaticBalanceAnalysisResultCodes
    {
        AnalysisSuccessful = 0,
        AnalysisNotAvailable = 1,
    }

    public enum DynamicBalanceAnalysisResultCodes
    {
        None = 0,
        AnalysisNotAvailable = 1,
    }

    public enum PlankAnalysisResultCodes
    {
        AnalysisSuccessful = 0,
        AnalysisNotAvailable = 1,
    }

    public enum PushUpsCMAnalysisResultCodes
    {
        Success = 0,
        AnalysisNotAvailable = 1,
    }

    public enum PlyoPushUpsAnalysisResultCodes
    {
        Success = 0,
        AnalysisNotAvailable = 1,
    }
}
