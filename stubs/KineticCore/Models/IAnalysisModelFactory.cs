// Stand-in for KineticCore (the force-plate vendor's analysis SDK): the analysis model factory that
// the SDK hands out. Set Mode, ColParams and PlateData, then per activity: Reset..., Get...Results
// (result code), Get...Algorithms (only after a success code).
using KineticCore.DataTypes;
using KineticCore.Models.Algorithms;
using KineticCore.Models.Detections;

namespace KineticCore.Models
{
    public interface IAnalysisModelFactory
    {
        SportMode Mode { get; set; }
        CollectionParams ColParams { get; set; }
        /// <summary>A SinglePlateStatic, or a DualPlateStatic for a front/back plate recording.</summary>
        SinglePlateStatic PlateData { get; set; }

        void ResetSwingAnalysisModel();
        SwingAnalysisResultCodes GetSwingAnalysisResults();
        SwingAlgorithms GetSwingAlgorithms();

        void ResetJumpAnalysisModel();
        JumpAnalysisResultCodes GetJumpAnalysisResults();
        JumpAlgorithms GetJumpAlgorithms();

        void ResetImtpAnalysisModel();
        ImtpAnalysisResultCodes GetImtpAnalysisResults();
        ImtpAlgorithms GetImtpAlgorithms();

        void ResetRepeatedHopsAnalysisModel();
        RepeatedHopsAnalysisResultCodes GetRepeatedHopsResults();
        RepeatedHopsAlgorithms GetRepeatedHopsAlgorithms();

        void ResetStaticBalanceAnalysisModel();
        StaticBalanceAnalysisResultCodes GetStaticBalanceAnalysisResults();
        StaticBalanceAlgorithms GetStaticBalanceAlgorithms();

        void ResetDynamicBalanceAnalysisModel();
        DynamicBalanceAnalysisResultCodes GetDynamicBalanceAnalysisResults();
        DynamicBalanceAlgorithms GetDynamicBalanceAlgorithms();

        void ResetPlankAnalysisModel();
        PlankAnalysisResultCodes GetPlankAnalysisResults();
        PlankAlgorithms GetPlankAlgorithms();

        void ResetPushUpsCMAnalysisModel();
        PushUpsCMAnalysisResultCodes GetPushUpsAnalysisResults();
        PushUpsCMAlgorithms GetPushUpsCMAlgorithms();

        void ResetPlyoPushUpsAnalysisModel();
        PlyoPushUpsAnalysisResultCodes GetPlyoPushUpsAnalysisResults();
        PlyoPushUpsAlgorithms GetPlyoPushUpsAlgorithms();
    }
}
