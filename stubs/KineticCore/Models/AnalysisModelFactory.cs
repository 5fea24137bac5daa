// Stand-in for KineticCore: the SDK's analysis model factory and its licence registration. The
// stand-in holds no licence (ValidLicensePresent stays false; validation reports
// ValidationUnavailable) and has no analysis engine: every Get...Results answers AnalysisNotAvailable,
// and Get...Algorithms gives an algorithm set over the plate data with empty results.
using System;
using System.Collections.Generic;
using KineticCore.DataTypes;
using KineticCore.Models.Algorithms;
using KineticCore.Models.Detections;

namespace KineticCore.Models
{
    public class AnalysisModelFactory : IAnalysisModelFactory
    {
        private static readonly List<string> Keys = new List<string>();

        /// <summary>Raised with the validation outcome and a message.</summary>
        public static event Action<KeyValidationStatus, string> OnKeyValidationResult;

        public static bool ValidLicensePresent => false;

        public static void AddKey(string key)
        {
            lock (Keys)
            {
                Keys.Add(key);
            }
        }

        public static void AddKeys(IEnumerable<string> keys)
        {
            foreach (var key in keys)
            {
                AddKey(key);
            }
        }

        public static void StartLicenseValidation()
        {
            OnKeyValidationResult?.Invoke(KeyValidationStatus.ValidationUnavailable, "No licence validation available in this build");
        }

        public SportMode Mode { get; set; }
        public CollectionParams ColParams { get; set; }
        public SinglePlateStatic PlateData { get; set; }

        public void ResetSwingAnalysisModel() { }
        public SwingAnalysisResultCodes GetSwingAnalysisResults() => SwingAnalysisResultCodes.AnalysisNotAvailable;
        public SwingAlgorithms GetSwingAlgorithms() => PlateData is DualPlateStatic dual
            ? new SwingDualAlgorithms(dual, ColParams)
            : new SwingAlgorithms(PlateData, ColParams);

        public void ResetJumpAnalysisModel() { }
        public JumpAnalysisResultCodes GetJumpAnalysisResults() => JumpAnalysisResultCodes.AnalysisNotAvailable;
        public JumpAlgorithms GetJumpAlgorithms() => new JumpAlgorithms(PlateData, ColParams);

        public void ResetImtpAnalysisModel() { }
        public ImtpAnalysisResultCodes GetImtpAnalysisResults() => ImtpAnalysisResultCodes.AnalysisNotAvailable;
        public ImtpAlgorithms GetImtpAlgorithms() => new ImtpAlgorithms(PlateData, ColParams);

        public void ResetRepeatedHopsAnalysisModel() { }
        public RepeatedHopsAnalysisResultCodes GetRepeatedHopsResults() => RepeatedHopsAnalysisResultCodes.AnalysisNotAvailable;
        public RepeatedHopsAlgorithms GetRepeatedHopsAlgorithms() => new RepeatedHopsAlgorithms(PlateData, ColParams);

        public void ResetStaticBalanceAnalysisModel() { }
        public StaticBalanceAnalysisResultCodes GetStaticBalanceAnalysisResults() => StaticBalanceAnalysisResultCodes.AnalysisNotAvailable;
        public StaticBalanceAlgorithms GetStaticBalanceAlgorithms() => new StaticBalanceAlgorithms(PlateData, ColParams);

        public void ResetDynamicBalanceAnalysisModel() { }
        public DynamicBalanceAnalysisResultCodes GetDynamicBalanceAnalysisResults() => DynamicBalanceAnalysisResultCodes.AnalysisNotAvailable;
        public DynamicBalanceAlgorithms GetDynamicBalanceAlgorithms() => new DynamicBalanceAlgorithms(PlateData, ColParams);

        public void ResetPlankAnalysisModel() { }
        public PlankAnalysisResultCodes GetPlankAnalysisResults() => PlankAnalysisResultCodes.AnalysisNotAvailable;
        public PlankAlgorithms GetPlankAlgorithms() => new PlankAlgorithms(PlateData, ColParams);

        public void ResetPushUpsCMAnalysisModel() { }
        public PushUpsCMAnalysisResultCodes GetPushUpsAnalysisResults() => PushUpsCMAnalysisResultCodes.AnalysisNotAvailable;
        public PushUpsCMAlgorithms GetPushUpsCMAlgorithms() => new PushUpsCMAlgorithms(PlateData, ColParams);

        public void ResetPlyoPushUpsAnalysisModel() { }
        public PlyoPushUpsAnalysisResultCodes GetPlyoPushUpsAnalysisResults() => PlyoPushUpsAnalysisResultCodes.AnalysisNotAvailable;
        public PlyoPushUpsAlgorithms GetPlyoPushUpsAlgorithms() => new PlyoPushUpsAlgorithms(PlateData, ColParams);
    }
}
