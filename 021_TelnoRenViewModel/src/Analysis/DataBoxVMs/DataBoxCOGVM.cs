/*
 * Drives a data box that shows a centre-of-pressure path, the left/right weight split,
 * pressure-pad frames and foot stance, taken either from live hardware events or from a recorded
 * take. In Live mode, the handlers subscribed in the constructor rebuild the bound properties from
 * each event, and each live handler that does work first checks that Mode is Live. In Playback
 * mode, the take's SwingAnalysis comes from the constructor and from TakeAnalysisChanged for this
 * viewport. Assigning it runs UpdateAnalysis, which builds the whole-take path, pressure frames
 * and stance in one pass, while OnPlaybackPositionChanged only picks the weight sample nearest the
 * current position. Both playback paths share the video sync offset rule in
 * GetCopAndWdVideoSyncedPlaybackPosition, and Dispose detaches the model events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TelnoRen.Collect.HardwareVersions;
using TelnoRen.Collect.Interfaces;
using TelnoRen.Common;
using TelnoRen.Common.Interfaces;
using TelnoRen.Common.Units;
using TelnoRen.DALRETIX.Analysis;
using TelnoRen.Model.Analysis;
using TelnoRen.Model.DataComputation.DataViews;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.ProgramSettings;
using TelnoRen.Model.ProgramSettings.Hardware;
using TelnoRen.Model.ProgramSettings.Program;
using TelnoRen.Utilities;
using TelnoRen.Utilities.Sampling;
using TelnoRen.ViewModel.Interfaces;


namespace TelnoRen.ViewModel.Analysis.DataBoxVMs
{
    public class DataBoxCOGVM : BaseDataBoxVM, IDataBoxCOGVM
    {
        #region Fields
        private readonly AnalysisModel _analysisModel;
        private readonly GeneralSettings _generalSettings;
        private readonly HardwareSettings _hardwareSettings;
        /// <summary>
        /// Identifies the viewport whose take this box follows; it filters TakeAnalysisChanged and
        /// is used to look up the video sync offset.
        /// </summary>
        private readonly ViewPort _viewPort;

        private bool _isPressureViewChecked;
        private bool _isStanceDataValid;
        private COGPathVisualData _cogPathData;
        private PressureVisualHostData _pressureData;
        private StanceVisualData _stance;
        private string _stanceWidth;
        private string _weightPercentageLeftFootText;
        private string _weightPercentageRightFootText;
        private double _weightDistributionLeftFootFraction;
        private double _weightDistributionRightFootFraction;
        private float _useColorSnapping;

        private SwingAnalysis _swingAnalysis;
        /// <summary>
        /// The default of 5 is replaced by the settings value at the end of the constructor.
        /// </summary>
        private int _snapColorLevels = 5;
        #endregion




        public DataBoxCOGVM(ViewPort viewPort, AnalysisModel analysisModel,
            GeneralSettings generalSettings, HardwareSettings hardwareSettings)
        {
            _viewPort = viewPort;
            _analysisModel = analysisModel;
            _generalSettings = generalSettings;
            _hardwareSettings = hardwareSettings;

            // Assigning through the property also writes the same value back into the settings,
            // because the setter stores it there too.
            IsPressureViewChecked = _generalSettings.DisplayPressureMapping;

            if (_analysisModel != null)
            {
                // Events are subscribed only when a model is given. The SwingAnalysis assignment
                // below runs UpdateAnalysis at once, before the trail and colour settings further
                // down are applied.
                _analysisModel.WorkAnalysis.TakeAnalysisChanged += HandlePlaybackTakeAnalysisChanged;

                SwingAnalysis = analysisModel.WorkAnalysis.GetNonSyncedAnalysis(viewPort);

                _analysisModel.LiveMotionPlateDataView.DataUpdated += UpdateLiveMotionPlateData;
                _analysisModel.LivePressurePadView.BaseStanceChanged += UpdateLiveBaseStanceData;
                _analysisModel.LivePressurePadView.FrameChanged += UpdateLivePressureData;
                _analysisModel.LivePressurePadView.StanceSampleReceived += UpdateLiveStanceSample;
                _analysisModel.LivePressurePadView.CopViewChanged += OnLivePressureDataViewCopViewChanged;
            }


            // The settings hold the trail duration in milliseconds; it is converted to a TimeSpan
            // here.
            MaxTrailDuration = TimeSpan.FromMilliseconds(generalSettings.MaxTrailDurationMS);
            SnapColorLevels = generalSettings.SnapColorLevels2;
            UseColorSnapping = generalSettings.UseColorSnapping;
        }

        /// <summary>
        /// Unlike the other bound properties, this stores the value directly instead of going
        /// through SetValue.
        /// </summary>
        public float UseColorSnapping
        {
            get { return _useColorSnapping; }
            set { _useColorSnapping = value; }
        }

        #region Public properties
        public override bool HasHelp
        {
            get { return true; }
        }

        /// <summary>
        /// Every assignment, even of the same instance, rebuilds all playback visuals through
        /// UpdateAnalysis.
        /// </summary>
        SwingAnalysis SwingAnalysis
        {
            get { return _swingAnalysis; }
            set
            {
                _swingAnalysis = value;
                UpdateAnalysis();
            }
        }

        TimeSpan _maxTrailDuration;
        public TimeSpan MaxTrailDuration
        {
            get
            {
                return _maxTrailDuration;
            }
            set
            {
                SetValue(ref _maxTrailDuration, value);
            }
        }

        /// <summary>
        /// Follows IsPersonStandingOnTop of the current centre-of-pressure view, in both live and
        /// playback.
        /// </summary>
        bool _isCopAndTrailVisible;
        public bool IsCopAndTrailVisible
        {
            get
            {
                return _isCopAndTrailVisible;
            }
            set
            {
                SetValue(ref _isCopAndTrailVisible, value);
            }
        }

        public int SnapColorLevels
        {
            get { return _snapColorLevels; }
            set
            {
                SetValue(ref _snapColorLevels, value);
            }
        }

        public string StanceWidth
        {
            get
            {
                return _stanceWidth;
            }
            set
            {
                SetValue(ref _stanceWidth, value);
            }
        }

        public PressureVisualHostData Pressure
        {
            get
            {
                return _pressureData;
            }
            set
            {
                SetValue(ref _pressureData, value);
            }
        }

        public override DataBoxType Type
        {
            get
            {
                return DataBoxType.COG;
            }
        }
        public override bool IsLiveCompatible
        {
            get { return true; }
        }
        public override bool IsPlaybackCompatible
        {
            get { return true; }
        }
        public COGPathVisualData CogPathData
        {
            get
            {
                return _cogPathData;
            }
            set
            {
                SetValue(ref _cogPathData, value);
            }
        }

        public bool IsPressureViewChecked
        {
            get
            {
                return _isPressureViewChecked;
            }
            set
            {
                // Writes through to the general settings before storing, so the choice is kept in
                // the shared settings object.
                _generalSettings.DisplayPressureMapping = value;
                SetValue(ref _isPressureViewChecked, value);
            }
        }

        public string WeightPercentageLeftFootText
        {
            get
            {
                return _weightPercentageLeftFootText;
            }
            private set
            {
                SetValue(ref _weightPercentageLeftFootText, value);
            }
        }

        public string WeightPercentageRightFootText
        {
            get
            {
                return _weightPercentageRightFootText;
            }
            private set
            {
                SetValue(ref _weightPercentageRightFootText, value);
            }
        }

        public double WeightDistributionLeftFootFraction
        {
            get
            {
                return _weightDistributionLeftFootFraction;
            }
            private set
            {
                SetValue(ref _weightDistributionLeftFootFraction, value);
            }
        }

        public double WeightDistributionRightFootFraction
        {
            get
            {
                return _weightDistributionRightFootFraction;
            }
            private set
            {
                SetValue(ref _weightDistributionRightFootFraction, value);
            }
        }

        public StanceVisualData Stance
        {
            get
            {
                return _stance;
            }
            private set
            {
                SetValue(ref _stance, value);
            }
        }

        /// <summary>
        /// Set true only when a valid stance has produced the current Stance value.
        /// </summary>
        public bool IsStanceDataValid
        {
            get
            {
                return _isStanceDataValid;
            }
            set
            {
                SetValue(ref _isStanceDataValid, value);
            }
        }
        #endregion //Properties

        void HandlePlaybackTakeAnalysisChanged(ViewPort viewport, SwingAnalysis analysis)
        {
            // Take changes raised for other viewports are ignored.
            if (viewport == _viewPort)
            {
                SwingAnalysis = analysis;
            }
        }

        public override void Dispose()
        {
            // Detaches each handler subscribed in the constructor, so the model's events no longer
            // hold a reference to this instance.
            _analysisModel.WorkAnalysis.TakeAnalysisChanged -= HandlePlaybackTakeAnalysisChanged;

            _analysisModel.LiveMotionPlateDataView.DataUpdated -= UpdateLiveMotionPlateData;
            _analysisModel.LivePressurePadView.BaseStanceChanged -= UpdateLiveBaseStanceData;
            _analysisModel.LivePressurePadView.FrameChanged -= UpdateLivePressureData;
            _analysisModel.LivePressurePadView.CopViewChanged -= OnLivePressureDataViewCopViewChanged;
            _analysisModel.LivePressurePadView.StanceSampleReceived -= UpdateLiveStanceSample;
        }

        private void UpdateLiveStanceSample(IStanceInfo stance)
        {
        }

        /// <summary>
        /// Uses the pressure pad's centre of pressure only as a fallback, while the motion plate
        /// has produced no centre-of-pressure samples. Once the plate has any, the plate's
        /// DataUpdated handler drives the display instead.
        /// </summary>
        void OnLivePressureDataViewCopViewChanged(object sender, EventArgs e)
        {
            if (Mode != DataBoxPresentationMode.Live)
            {
                return;
            }

            if (_analysisModel.LiveMotionPlateDataView != null &&
                _analysisModel.LiveMotionPlateDataView.CentreOfGravity.CenterOfPressure.Any())
            {
                return;
            }

            var copView = _analysisModel.LivePressurePadView.CenterOfPressure;
            if (copView == null)
            {
                return;
            }

            UpdateLiveCopAndWeightDistribution(copView);
        }

        /// <summary>
        /// Builds a single-frame pressure display from one live sample; a null sample clears the
        /// display.
        /// </summary>
        void UpdateLivePressureData(IPressureSample value)
        {
            if (Mode != DataBoxPresentationMode.Live)
            {
                return;
            }

            if (value == null)
            {
                Pressure = null;
                return;
            }

            // Because of the mode check above, GetMpVersion always takes its Live branch here, so
            // the layout comes from the currently configured hardware.
            var ppVersion = GetMpVersion(Mode).PressurePad;
            var cachedCells = CreateCachedCellValues(value, ppVersion);
            var frameData = new PressureDataVisualFrameData(cachedCells);
            var frame = new PressureDataVisualFrame(value.TimeStamp, frameData);
            Pressure = new PressureVisualHostData
            {
                Layout = new PressureDataLayout(ppVersion.Rows, ppVersion.Columns, ppVersion.SensitiveBounds.Dimensions),
                NormalizeColorRangeOnAllSamples = !IsLiveMode,
                PreCacheData = !IsLiveMode,
                PresentationData = new List<PressureDataVisualFrame> { frame },
            };
        }

        /// <summary>
        /// Playback rebuilds everything from the current take. Live keeps whatever is shown until
        /// the next live event replaces it. Any other value throws.
        /// </summary>
        protected override void OnModeChanged(DataBoxPresentationMode value, DataBoxPresentationMode oldValue)
        {
            base.OnModeChanged(value, oldValue);

            switch (value)
            {
                case DataBoxPresentationMode.Playback:
                    UpdateAnalysis();
                    break;
                case DataBoxPresentationMode.Live:
                    return;
                default:
                    throw new ArgumentOutOfRangeException("value");
            }
        }

        /// <summary>
        /// Live uses the configured hardware version, while Playback uses the version recorded with
        /// the take, so a take is laid out on the pad it was captured with. The Playback branch
        /// dereferences SwingAnalysis.DataView, so callers check both for null first.
        /// </summary>
        MotionPlateVersion GetMpVersion(DataBoxPresentationMode value)
        {
            switch (value)
            {
                case DataBoxPresentationMode.Live:
                    return MotionPlateSpecifications.GetFromVersionNumber(SettingsModel.Instance.Hardware.MotionPlateVersion);
                case DataBoxPresentationMode.Playback:
                    return MotionPlateSpecifications.GetFromVersionNumber(SwingAnalysis.DataView.MotionPlateVersion);
                default:
                    throw new ArgumentOutOfRangeException("value");
            }
        }

        /// <summary>
        /// Select is lazy, so each frame's cell list is built only when the consumer enumerates the
        /// sequence, and again on every later enumeration. Frame times are shifted by
        /// videoSyncOffset.
        /// </summary>
        IEnumerable<PressureDataVisualFrame> CreatePresentationPressureDataSamples(PressurePadView ppData, PressurePadVersion ppVersion, TimeSpan videoSyncOffset)
        {
            return ppData.Samples.Select(stanceInfo =>
                new PressureDataVisualFrame(stanceInfo.Frame.TimeStamp + videoSyncOffset,
                new PressureDataVisualFrameData(CreateCachedCellValues(stanceInfo.Frame, ppVersion))));
        }

        /// <summary>
        /// Produces a sparse list in which only non-zero readings become cells, each paired with
        /// the physical bounds at the same row and column. For a 3×3 frame where only [0,1]=12 and
        /// [2,2]=40 are non-zero, the result has two entries. The sample array must not be larger
        /// than the pad's cell-bounds grid in either dimension, or the bounds lookup goes out of
        /// range.
        /// </summary>
        static IEnumerable<PressureDataVisualFrameCellSample> CreateCachedCellValues(IPressureSample sample, PressurePadVersion ppVersion)
        {
            var cached = new List<PressureDataVisualFrameCellSample>();
            var ppCellBounds = ppVersion.GetCellBounds(false);

            for (int row = 0; row < sample.Data.GetLength(0); row++)
            {
                for (int col = 0; col < sample.Data.GetLength(1); col++)
                {
                    int tube = sample.Data[row, col];

                    if (tube == 0)
                    {
                        continue;
                    }

                    SIRectangle cellBounds = ppCellBounds[row, col];
                    var cachedSample = new PressureDataVisualFrameCellSample { RealBounds = cellBounds, Value = tube };
                    cached.Add(cachedSample);
                }
            }

            return cached;
        }

        /// <summary>
        /// The stance label updates on every live stance, valid or not, but the visual is rebuilt
        /// only for a valid stance. On a null or invalid stance, only the validity flag drops and
        /// the previous Stance object stays in place.
        /// </summary>
        void UpdateLiveBaseStanceData(IStanceInfo stance)
        {
            if (Mode != DataBoxPresentationMode.Live)
            {
                return;
            }

            UpdateStanceLabels(stance);

            if (stance != null && stance.IsValid)
            {
                var mpVersion = GetMpVersion(Mode);
                var leftFootprint = stance.LeftFoot.Analysis;
                var rightFootprint = stance.RightFoot.Analysis;


                // The right foot angle is negated while the left is used as is; UpdateAnalysis
                // does the same, so the two must change together.
                Stance = new StanceVisualData
                {
                    Dimensions = mpVersion.PressurePad.SensitiveBounds.Dimensions,
                    LeftFootCenter = leftFootprint.Center,
                    RightFootCenter = rightFootprint.Center,
                    LeftFootAngle = leftFootprint.Angle,
                    RightFootAngle = -(rightFootprint.Angle)
                };

                IsStanceDataValid = true;
            }
            else
            {
                IsStanceDataValid = false;
            }
        }

        /// <summary>
        /// Recomputes the path and weight split from the model's centre-of-gravity view on each
        /// plate update.
        /// </summary>
        void UpdateLiveMotionPlateData(LiveMotionPlateDataView mpView)
        {
            if (Mode != DataBoxPresentationMode.Live)
            {
                return;
            }

            UpdateLiveCopAndWeightDistribution(_analysisModel.LiveMotionPlateDataView.CentreOfGravity);
        }

        /// <summary>
        /// A null view clears the path and weight split. Live samples are drawn with no sync
        /// offset. The path gets points only while someone stands on the plate and samples exist;
        /// otherwise PointSamples is null and only the dimensions are set.
        /// </summary>
        void UpdateLiveCopAndWeightDistribution(CentreOfGravityView copView)
        {
            if (copView == null)
            {
                CogPathData = new COGPathVisualData();
                ResetWeightDistribution();
                return;
            }

            IsCopAndTrailVisible = copView.IsPersonStandingOnTop;

            var videoSyncOffset = TimeSpan.Zero;

            List<COGPointSample> copPathSamples = null;
            if (copView.CenterOfPressure.Any() && IsCopAndTrailVisible)
            {
                copPathSamples = CreatePresentationCopPathSamples(copView.CenterOfPressure, videoSyncOffset).ToList();
            }

            CogPathData = new COGPathVisualData
            {
                PointSamples = copPathSamples,
                Dimensions = copView.Size,
                DoPreCacheData = false
            };

            // Only the newest distribution sample matters live. LastOrDefault yields null on an
            // empty list, which resets the display.
            var latestDistributionSample = copView.Distribution.LastOrDefault();
            UpdateWeightDistribution(latestDistributionSample, copView.IsPersonStandingOnTop);
        }

        /// <summary>
        /// Shows the split only for a non-null sample while someone is standing; otherwise it
        /// resets. Fractions.First is the left foot and Second the right. The "0%" format
        /// multiplies by 100 and rounds, so 0.62 shows "62%", while the raw fraction is kept for
        /// bindings.
        /// </summary>
        void UpdateWeightDistribution(CopDistributionSample distribution, bool isPersonStandingOnTop)
        {
            if (distribution != null && isPersonStandingOnTop)
            {
                var wd = distribution.LeftRightDistribution;
                WeightPercentageLeftFootText = string.Format("{0:0%}", wd.Fractions.First);
                WeightPercentageRightFootText = string.Format("{0:0%}", wd.Fractions.Second);
                WeightDistributionLeftFootFraction = wd.Fractions.First;
                WeightDistributionRightFootFraction = wd.Fractions.Second;
            }
            else
            {
                ResetWeightDistribution();
            }
        }

        /// <summary>
        /// A "-" marks missing data in both labels, and both fractions drop to zero.
        /// </summary>
        void ResetWeightDistribution()
        {
            WeightPercentageLeftFootText = "-";
            WeightPercentageRightFootText = "-";
            WeightDistributionLeftFootFraction = 0;
            WeightDistributionRightFootFraction = 0;
        }

        /// <summary>
        /// Only Playback reacts. The position is shifted by the sync offset before the nearest
        /// weight sample is looked up, and the path and pressure frames are not rebuilt here.
        /// </summary>
        protected override void OnPlaybackPositionChanged(TimeSpan time, TimeSpan prevTime)
        {
            base.OnPlaybackPositionChanged(time, prevTime);

            if (Mode != DataBoxPresentationMode.Playback)
            {
                return;
            }

            if (SwingAnalysis != null && SwingAnalysis.DataView != null && SwingAnalysis.DataView.CenterOfPressure != null)
            {
                var copView = SwingAnalysis.DataView.CenterOfPressure;
                TimeSpan copAndWdSyncOffset;
                TimeSpan copAndWdPlaybackPosition;

                GetCopAndWdVideoSyncedPlaybackPosition(copView,
                    out copAndWdSyncOffset,
                    out copAndWdPlaybackPosition);

                // BinarySearchNearestBy on Time.Ticks relies on Distribution being sorted by time.
                var wdSample = copView.Distribution.BinarySearchNearestBy(
                    sample => sample.Time.Ticks, copAndWdPlaybackPosition.Ticks);

                var isPersonStandingOnTop = copView.IsPersonStandingOnTop;

                UpdateWeightDistribution(wdSample, isPersonStandingOnTop);
            }
            else
            {
                ResetWeightDistribution();
            }
        }

        /// <summary>
        /// Moves each sample forward by videoSyncOffset; the sequence stays lazy until enumerated.
        /// </summary>
        static IEnumerable<COGPointSample> CreatePresentationCopPathSamples(IEnumerable<TimeSample<SIDistance2D>> copSamples, TimeSpan videoSyncOffset)
        {
            return copSamples.Select(copSample =>
                new COGPointSample(copSample.Data, copSample.Time + videoSyncOffset));
        }

        /// <summary>
        /// Convert.ToInt32 rounds to the nearest whole number with ties to even, so 42.6 cm shows
        /// "43 cm" and 42.5 cm shows "42 cm". In imperial units the centimetres are converted to
        /// inches first and then rounded the same way.
        /// </summary>
        void UpdateStanceLabels(IStanceInfo stance)
        {
            if (stance == null || !stance.IsValid)
            {
                StanceWidth = "-";
                return;
            }

            var metricValue = stance.StanceWidth.Centimeters;
            if (_generalSettings.Units == UnitSystem.Metric)
            {
                StanceWidth = Convert.ToInt32(metricValue) + " cm";
            }
            else
            {
                var imperialValue = UnitConverter.ConvertDistanceFromSIToImperial(metricValue, SIUnitTypes.Centimeters, ImperialUnitTypes.Inches);
                StanceWidth = Convert.ToInt32(imperialValue) + " in";
            }
        }

        /// <summary>
        /// Rebuilds all playback visuals from the current take, and does nothing when there is no
        /// take or no data view. Each section handles its own missing data. A null
        /// centre-of-pressure view leaves the previous path untouched but resets the weights, and a
        /// missing pressure pad clears pressure, stance and the stance label.
        /// </summary>
        void UpdateAnalysis()
        {
            if (SwingAnalysis == null)
            {
                return;
            }

            if (SwingAnalysis.DataView == null)
            {
                return;
            }

            var mpVersion = GetMpVersion(Mode);
            var ppVersion = mpVersion.PressurePad;
            var fpVersion = mpVersion.ForcePlate;

            var copView = SwingAnalysis.DataView.CenterOfPressure;

            TimeSpan copAndWdSyncOffset;
            TimeSpan copAndWdPlaybackPosition;
            // Called before the null check below, because it handles a null view by using a zero
            // offset.
            GetCopAndWdVideoSyncedPlaybackPosition(copView, out copAndWdSyncOffset, out copAndWdPlaybackPosition);

            if (copView != null)
            {
                var keyPoints = SwingAnalysis.KeyPoints;
                var copPathSamples = CreatePresentationCopPathSamples(copView.CenterOfPressure, copAndWdSyncOffset);
                // The path window runs from half a second before StartOfTakeAway to one second
                // after Impact. With takeaway at 1.2 s and impact at 2.4 s, it covers 0.7 s to 3.4
                // s.
                var copPathStartTime = keyPoints.StartOfTakeAway - TimeSpan.FromSeconds(0.5);
                var copPathEndTime = keyPoints.Impact + TimeSpan.FromSeconds(1);

                // ToList materialises the lazy sequence, so the visual holds a fixed list.
                var copPath = copPathSamples.ToList();

                CogPathData = new COGPathVisualData
                {
                    PathStartTime = copPathStartTime,
                    PathEndTime = copPathEndTime,
                    PointSamples = copPath,
                    Dimensions = copView.Size,
                    DoPreCacheData = true
                };

                IsCopAndTrailVisible = copView.IsPersonStandingOnTop;
            }

            // Checking Distribution.Any keeps the binary search off an empty list.
            if (copView != null && copView.Distribution.Any())
            {
                var wdSample = copView.Distribution.BinarySearchNearestBy(
                    sample => sample.Time.Ticks, copAndWdPlaybackPosition.Ticks);

                var isPersonStandingOnTop = copView.IsPersonStandingOnTop;

                UpdateWeightDistribution(wdSample, isPersonStandingOnTop);
            }
            else
            {
                ResetWeightDistribution();
            }



            IStanceInfo baseStance = null;
            if (SwingAnalysis.DataView.PressurePad != null)
            {
                // Pressure frames get a zero offset, unlike the centre-of-pressure path above,
                // which uses copAndWdSyncOffset.
                Pressure = new PressureVisualHostData
                {
                    Layout = new PressureDataLayout(ppVersion.Rows, ppVersion.Columns, ppVersion.SensitiveBounds.Dimensions),
                    NormalizeColorRangeOnAllSamples = !IsLiveMode,
                    PreCacheData = !IsLiveMode,
                    PresentationData = CreatePresentationPressureDataSamples(SwingAnalysis.DataView.PressurePad, ppVersion, TimeSpan.Zero),
                };

                baseStance = SwingAnalysis.DataView.PressurePad.BaseStance;
            }
            else
            {
                Pressure = null;
            }

            if (baseStance != null && baseStance.IsValid)
            {
                Stance = new StanceVisualData
                {
                    Dimensions = mpVersion.PressurePad.SensitiveBounds.Dimensions,
                    LeftFootCenter = baseStance.LeftFoot.Analysis.Center,
                    RightFootCenter = baseStance.RightFoot.Analysis.Center,
                    LeftFootAngle = baseStance.LeftFoot.Analysis.Angle,
                    RightFootAngle = -baseStance.RightFoot.Analysis.Angle
                };

                IsStanceDataValid = true;
            }
            else
            {
                IsStanceDataValid = false;
                Stance = null;
            }

            // Runs last with the base stance, so a missing or invalid stance shows "-".
            UpdateStanceLabels(baseStance);
        }

        /// <summary>
        /// The video offset applies only when the view says its data is not already synced to
        /// video; otherwise it is zero. Samples are drawn at their time plus the offset and looked
        /// up at the position minus it. With a 300 ms offset at a playback position of 2.0 s, the
        /// sample recorded at 1.7 s is selected.
        /// </summary>
        void GetCopAndWdVideoSyncedPlaybackPosition(CentreOfGravityView copView, out TimeSpan copAndWdSyncOffset, out TimeSpan copAndWdPlaybackPosition)
        {
            var videoSyncOffset = _analysisModel.WorkAnalysis.GetVideoSyncOffset(_viewPort);
            copAndWdSyncOffset = (copView != null && !copView.IsCopAndWeightDistributionSyncedToVideo) ?
                                    videoSyncOffset : TimeSpan.Zero;

            copAndWdPlaybackPosition = PlaybackPosition - copAndWdSyncOffset;
        }
    }
}
