/*
 * Builds a centre-of-gravity view from either pressure-pad stance frames or force-plate load
 * channels. Both factories first reduce their input to a list of InputSample points, each holding
 * a centre of pressure, a matching stance and a time. They pass that list to the private
 * constructor, which derives the weight distribution per sample, a neighbour-linked analysis of
 * that distribution, the centre-of-pressure track and whether anyone stood on the plate. The raw
 * sample list is kept so UpdateBaseStance and Clone can rebuild the derived collections without
 * rereading hardware data. Invalid input and failures while building fall back to an empty view.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Linq;
using TelnoRen.Collect.Interfaces;
using TelnoRen.Collect.HardwareVersions;

using TelnoRen.Common.Interfaces;
using TelnoRen.Common.Units;
using TelnoRen.DALRETIX.Common;
using TelnoRen.Model.DataComputation.Hardware;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.ProgramSettings.Hardware;
using TelnoRen.Utilities.Extensions;
using TelnoRen.Services.Logging;
using TelnoRen.Utilities.Sampling;
using System.Windows;
using TelnoRen.Collect.Common;
using MelraLin.Utils.Extensions;

namespace TelnoRen.Model.DataComputation.DataViews
{
    /// <summary>
    /// One time point used by both input paths: the centre of pressure, the stance frame matched to
    /// it, and its timestamp.
    /// </summary>
    public class InputSample
    {
        public SIDistance2D Cop;
        public IStanceInfo Stance;
        public TimeSpan Time;
    }

    public class CentreOfGravityView : FPDataView
    {
        /// <summary>
        /// One entry per distribution sample, linked to its neighbours; empty for fewer than three
        /// samples and null if the analysis threw.
        /// </summary>
        public readonly ReadOnlyCollection<AnalyzeInfo2D> DistributionAnalysis;
        public readonly ReadOnlyCollection<TimeSample<SIDistance2D>> CenterOfPressure;
        /// <summary>
        /// True when at least one sample's stance reports a maximum pressure above zero.
        /// </summary>
        public readonly bool IsPersonStandingOnTop;
        public readonly ReadOnlyCollection<CopDistributionSample> Distribution;

        private readonly IStanceInfo _baseStance;
        private readonly MotionPlateVersion _mpSpec;
        /// <summary>
        /// Kept so UpdateBaseStance and Clone can recompute; the same list instance is handed to
        /// the new view rather than copied.
        /// </summary>
        private readonly List<InputSample> _inputSamples;
        private readonly AnalysisSettings _settings;

        /// <summary>
        /// The pressure pad's sensitive bounds or the force plate's dimensions, depending on the
        /// factory; zero for an empty view.
        /// </summary>
        public SIDistance2D Size { get; set; }

        /// <summary>
        /// Derives every public collection from the input samples; when settings or the sample list
        /// is null, all three collections are empty and IsPersonStandingOnTop is false.
        /// </summary>
        private CentreOfGravityView(MotionPlateVersion mpSpec, SIDistance2D size, AnalysisSettings settings,
                                 List<InputSample> inputSamples, IStanceInfo baseStance, 
                                 bool isCopTimestampsSyncedToVideo)
        {
            Size = size;
            _mpSpec = mpSpec;
            _inputSamples = inputSamples;
            _settings = settings;
            _baseStance = baseStance;
            IsCopAndWeightDistributionSyncedToVideo = isCopTimestampsSyncedToVideo;
   
            // Both flags test the same condition, so the distribution outputs and the pressure
            // track are either both filled or both empty.
            var areCogChannelsStreaming = _settings != null && _inputSamples != null;
            var isCopChannelStreaming = _settings != null && _inputSamples != null;

            if (!areCogChannelsStreaming)
            {
                Distribution = new List<CopDistributionSample>().AsReadOnly();
                DistributionAnalysis = new List<AnalyzeInfo2D>().AsReadOnly();
            }
            else
            {
                var dist = GetDistributionSamples(settings, inputSamples, baseStance);
                var distAnalysis = CalculateCOGAnalysisData(dist);
                Distribution = dist.AsReadOnly();
                // CalculateCOGAnalysisData returns null after an exception, and that null is
                // passed through rather than replaced by an empty list.
                DistributionAnalysis = distAnalysis != null ? distAnalysis.AsReadOnly() : null;
            }

            if (isCopChannelStreaming)
            {
                CenterOfPressure = inputSamples.Select(s =>
                {
                    return new TimeSample<SIDistance2D>(s.Time, s.Cop);
                }).ToList().AsReadOnly();
            }
            else
            {
                CenterOfPressure = new List<TimeSample<SIDistance2D>>().AsReadOnly();
            }

            IsPersonStandingOnTop = inputSamples != null && inputSamples.Any(s => s.Stance != null && s.Stance.PressureStats.Max > 0.0);
        }

        /// <summary>
        /// Yields a view with empty collections and no plate size, settings or samples.
        /// </summary>
        private CentreOfGravityView()
        {
            IsPersonStandingOnTop = false;
            Distribution = new List<CopDistributionSample>().AsReadOnly();
            DistributionAnalysis = new List<AnalyzeInfo2D>().AsReadOnly();
            CenterOfPressure = new List<TimeSample<SIDistance2D>>().AsReadOnly();
        }

        /// <summary>
        /// Turns each input sample into a left-right and a heel-toe distribution at the same time;
        /// a null sequence yields an empty list.
        /// </summary>
        private List<CopDistributionSample> GetDistributionSamples(AnalysisSettings settings, IEnumerable<InputSample> inputSamples, IStanceInfo baseStance)
        {
            var samples = new List<CopDistributionSample>();
            if (inputSamples == null)
                return samples;

            foreach (var inputSample in inputSamples)
            {
                var stance = inputSample.Stance;

                var cop = inputSample.Cop;

                // A foot without pressure statistics counts as zero pressure.
                var pressureLeftFoot = stance.LeftFoot.PressureStats != null ? stance.LeftFoot.PressureStats.Sum : 0;
                var pressureRightFoot = stance.RightFoot.PressureStats != null ? stance.RightFoot.PressureStats.Sum : 0;

                SIDistribution2? weightDistribution;

                // Calculate center of gravity and distribution
                bool isMp5 = _mpSpec.PressurePad.Version == 5;
                // Without a base stance, or on a version 5 pressure pad, the distribution comes
                // from the centre of pressure and each foot's summed pressure; otherwise the
                // centre of pressure is measured against the base stance's feet.
                if (baseStance == null || isMp5)
                {
                    weightDistribution = CenterOfPressureUtils.GetCopDistribution(null, cop,
                                                                                   pressureLeftFoot,
                                                                                   pressureRightFoot);
                }
                else
                {
                    var leftFoot = baseStance.LeftFoot;
                    var rightFoot = baseStance.RightFoot;

                    weightDistribution = CenterOfPressureUtils.GetCopDistributionFromCopVsStance(cop, leftFoot, rightFoot);
                }

                // If no distribution could be derived, both axes fall back to an even split.
                var cogInfo = new CopDistributionSample
                                  {
                                       LeftRightDistribution = weightDistribution.HasValue ? weightDistribution.Value.X : SIDistribution.Even,
                                       HeelToeDistribution = weightDistribution.HasValue ? weightDistribution.Value.Y : SIDistribution.Even,
                                       Time = inputSample.Time
                                  };

                samples.Add(cogInfo);
            }

            return samples;
        }

        /// <summary>
        /// Null settings and samples send the constructor down its empty branches.
        /// </summary>
        public static CentreOfGravityView CreateEmpty()
        {
            return new CentreOfGravityView(null, SIDistance2D.Zero, null, null, null, false);
        }

        /// <summary>
        /// Keeps only stance frames that are non-null, report data and carry pressure statistics,
        /// using their own centre of pressure and frame timestamp. A null sequence gives an empty
        /// view, and the result is marked as synced to video.
        /// </summary>
        public static CentreOfGravityView CreateFromPressurePlateData(AnalysisSettings settings,
                                                                       MotionPlateVersion mpSpecs,
                                                                       IStanceInfo baseStance, 
                                                                       IEnumerable<IStanceInfo> stanceData)
        {
            if (stanceData == null)
                return CreateEmpty();

            var inputSamples = new List<InputSample>();

            foreach (var s in stanceData)
            {
                if (s != null && s.HasData && s.PressureStats != null)
                {
                    var copPosition = s.PressureStats.CenterOfPressure; 
                    var sample = new InputSample
                                {
                                    Cop = copPosition,
                                    Stance = s,
                                    Time = s.Frame.TimeStamp
                                };

                    inputSamples.Add(sample);
                }
            }

            var view = new CentreOfGravityView(mpSpecs, mpSpecs.PressurePad.SensitiveBounds.Dimensions, settings, inputSamples, baseStance, true);
            return view;
        }

        /// <summary>
        /// Computes the centre of pressure from the four vertical load channels and pairs each
        /// force-plate sample with the stance frame nearest to it in time. The result is flagged as
        /// not synced to video.
        /// </summary>
        public static CentreOfGravityView CreateFromMotionPlateData(AnalysisSettings settings,
                                                                     MotionPlateVersion mpSpecs,
                                                                     IForcePlateData fpData,
                                                                     IStanceInfo baseStance,
                                                                     IList<IStanceInfo> stanceSamples,
                                                                     bool isLeftHanded)
        {
            try 
            {
                if (!FPDataIsValid(fpData))
                    return CreateEmpty();

                var inputSamples = new List<InputSample>();

                // Channels 4, 5, 2 and 3 are read as the front-left, front-right, back-left and
                // back-right vertical loads.
                var frontLeftZBuffer = fpData.GetData(4);
                var frontRightZBuffer = fpData.GetData(5);
                var backLeftZBuffer = fpData.GetData(2);
                var backRightZBuffer = fpData.GetData(3); 
        
                // Missing or unequal channels throw, and the catch below turns that into an empty
                // view.
                if (frontLeftZBuffer == null || frontRightZBuffer == null || backLeftZBuffer == null || backRightZBuffer == null)
                    throw new Exception("Some of the needed channels did not contain any newData.");

                if (frontLeftZBuffer.Count != frontRightZBuffer.Count || frontLeftZBuffer.Count != backLeftZBuffer.Count 
                    || frontLeftZBuffer.Count != backRightZBuffer.Count)
                    throw new Exception("Buffersizes for the COGView channels were not equal");

                var count = frontLeftZBuffer.Count;

                var specs = mpSpecs.ForcePlate;
                
                // Passed to MinIndexBy with each lookup and replaced by the last match found.
                var initStancePos = 0;

               for (int i = 0; i < count; i++)
                {
                    var kx1 = frontLeftZBuffer.Get(i).Value;
                    var kx2 = frontRightZBuffer.Get(i).Value;
                    var ky1 = backLeftZBuffer.Get(i).Value;
                    var ky2 = backRightZBuffer.Get(i).Value;

                    var calculatedPressedCenterOfPressure = CenterOfPressureUtils.GetCopFromForcePlateData(isLeftHanded, specs, kx1, kx2, ky1, ky2);
                    TimeSpan fpTime = frontLeftZBuffer.Get(i).Time;

                    // Get associated stance data
                    var stancePos = stanceSamples.MinIndexBy(s => Math.Abs(s.Frame.TimeStamp.Ticks - fpTime.Ticks), initStancePos);
                    // A negative index means no stance frame matched, so this force-plate sample
                    // is dropped.
                    if (stancePos < 0)
                    {
                        //No corresponding stance information.
                        continue;
                    }
                    initStancePos = stancePos;

                    var inputSample = new InputSample
                                        {
                                            Cop = calculatedPressedCenterOfPressure,
                                            Stance = stanceSamples != null ? stanceSamples[stancePos] : null,
                                            Time = fpTime
                                        };

                    inputSamples.Add(inputSample);
                }

                var view = new CentreOfGravityView(mpSpecs, mpSpecs.ForcePlate.Dimensions, settings, inputSamples, baseStance, false);

                return view;
            }
            catch (Exception ex) 
            { 
                Log.Model.Error("Could not create CentreOfGravityView. Returning empty view." + ex); 
                return CreateEmpty();
            }
        }

        /// <summary>
        /// Reuses the old view's samples, size and sync flag, so only the distribution outputs
        /// change with the new base stance.
        /// </summary>
        public static CentreOfGravityView UpdateBaseStance(AnalysisSettings settings, CentreOfGravityView viewWithOldBaseStance,
                                                            MotionPlateVersion mpSpecs, IStanceInfo newBaseStance)
        {
            var updated = new CentreOfGravityView(mpSpecs, viewWithOldBaseStance.Size, settings, viewWithOldBaseStance._inputSamples,
                                                  newBaseStance, viewWithOldBaseStance.IsCopAndWeightDistributionSyncedToVideo);

            return updated;
        }

        /// <summary>
        /// Points use the first percentage of the left-right distribution as X and that of the
        /// heel-toe distribution as Y. With n samples the loop yields n - 2 interior entries, and
        /// one end entry is added on each side, so 5 samples give 3 + 2 = 5 entries. Fewer than
        /// three samples give an empty list, and an exception gives null.
        /// </summary>
        public static List<AnalyzeInfo2D> CalculateCOGAnalysisData(IList<CopDistributionSample> samples)
        {
            try
            {
                if (samples == null || samples.Count < 3)
                    return new List<AnalyzeInfo2D>();

                var finalData = new List<AnalyzeInfo2D>();

                for (var i = 1; i < samples.Count - 1; i++)
                {
                    var earlierCopInfo = samples[i - 1];
                    var currentCopInfo = samples[i];
                    var nextCopInfo = samples[i + 1];

                    var earlierPoint = new Point(earlierCopInfo.LeftRightDistribution.Percentages.First,
                                                 earlierCopInfo.HeelToeDistribution.Percentages.First);

                    var currentPoint = new Point(currentCopInfo.LeftRightDistribution.Percentages.First,
                                                 currentCopInfo.HeelToeDistribution.Percentages.First);

                    var nextPoint = new Point(nextCopInfo.LeftRightDistribution.Percentages.First,
                                              nextCopInfo.HeelToeDistribution.Percentages.First);

                    var analyzeInfo = new AnalyzeInfo2D(currentPoint, earlierPoint, nextPoint,
                                                        currentCopInfo.Time, earlierCopInfo.Time, nextCopInfo.Time);
                    finalData.Add(analyzeInfo);
                }

                var firstCopInfo = samples.First();
                var lastCopInfo = samples.Last();

                // Copy first and last samples to simulate a "dangling" node in the visualization
                var firstCopCopy = finalData[0].Clone();
                var lastCopCopy = finalData[finalData.Count - 1].Clone();

                // The end entries keep the neighbour links of the nearest interior entry and take
                // only their position and time from the first or last sample.
                firstCopCopy.Position = new Point(firstCopInfo.LeftRightDistribution.Percentages.First,
                                                 firstCopInfo.HeelToeDistribution.Percentages.First);
                lastCopCopy.Position = new Point(lastCopInfo.LeftRightDistribution.Percentages.First,
                                                 lastCopInfo.HeelToeDistribution.Percentages.First);

                firstCopCopy.Time = firstCopInfo.Time;
                lastCopCopy.Time = lastCopInfo.Time;

                // Both copies are cloned before either insert, so each one comes from an interior
                // entry.
                finalData.Insert(0, firstCopCopy);
                finalData.Add(lastCopCopy);

                return finalData;
            }
            catch (Exception ex)
            {
                Log.Model.Error("CentreOfGravityView.CalculateCOGAnalysisData(): COG analysis failed. Returning null;" + ex);
                return null;
            }
        }
                
        /// <summary>
        /// Rebuilds from the same settings, base stance and input list; the derived collections are
        /// recomputed while the input list is shared with this view.
        /// </summary>
        public CentreOfGravityView Clone()
        {
            var retVal = new CentreOfGravityView(_mpSpec, Size, _settings, _inputSamples,
                                                  _baseStance, IsCopAndWeightDistributionSyncedToVideo);
            
            return retVal;
        }

        public override string Name { get { return "Centre of Gravity view"; } }
        public bool IsCopAndWeightDistributionSyncedToVideo { get; private set; }

       }
}
