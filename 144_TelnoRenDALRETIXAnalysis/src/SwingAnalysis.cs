/*
 * Derives timing key points and phase intervals for a recorded take from its centre-of-pressure,
 * spin-kick and angular-momentum data, then computes facts per phase such as tempo, rhythm, weight
 * distribution, shift and smoothness. Create builds a TakeDataView and runs the detecting
 * constructor, and it falls back to fixed default key points when detection fails. Assigning
 * KeyPoints, or a KeyPointChanged event from the current object, reruns HandleKeyPointsChanged,
 * which rebuilds PhaseInfo and SwingFacts and signals AnalysisChanged on a pool thread. State
 * lives in fields guarded by one reentrant lock. A snapshot of the first key points lets GetState
 * tell automatic values from edited ones.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using TelnoRen.Common;
using TelnoRen.Common.Interfaces;
using TelnoRen.DALRETIX.Common;
using TelnoRen.Model.DataComputation.DataViews;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.ProgramSettings.Hardware;
using TelnoRen.Services.Logging;
using TelnoRen.Utilities;
using TelnoRen.Utilities.Extensions;

namespace TelnoRen.DALRETIX.Analysis {
    /// <summary>
    /// Instances come only from Create or Clone, because every constructor is private.
    /// </summary>
    public class SwingAnalysis {
        #region Fields

        /// <summary>
        /// Current key points. The KeyPoints setter keeps this object subscribed to KeyPointChanged
        /// so that edits recompute the analysis.
        /// </summary>
        private KeyPoints _keyPoints;
        /// <summary>
        /// Snapshot cloned once in GenerateFrom. GetState compares current values against it to
        /// tell Automatic or Default from Manual.
        /// </summary>
        private KeyPoints _initialKeyPoints;

        /// <summary>
        /// Set by HandleKeyPointsChanged and GenerateFrom. Create and GetDefault read it to decide
        /// whether to fall back or return null.
        /// </summary>
        private bool _isSuccessful;

        /// <summary>
        /// Raised through Task.Factory.StartNew, so handlers run on a pool thread after the lock is
        /// released, and handler exceptions are only logged.
        /// </summary>
        public event Action AnalysisChanged;

        /// <summary>
        /// Monitor locks are reentrant, so setters that lock again inside GenerateFrom or the
        /// handler do not deadlock.
        /// </summary>
        private readonly object _syncRoot = new object();
        private SwingFacts _swingFacts;

        private TakeDataView _dataView;

        /// <summary>
        /// Maps each SwingPhases value to its interval. CalculatePhaseInfo replaces it on every key
        /// point change, and Clear empties it.
        /// </summary>
        private IDictionary<SwingPhases, TimeInterval> _phaseInfo;
        #endregion

        #region Constructors

        /// <summary>
        /// Leaves every field unset; Clone uses it and fills the fields itself.
        /// </summary>
        private SwingAnalysis() {
        }

        /// <summary>
        /// Used by the default paths. It records the weight and data view, then hands the supplied
        /// key points to GenerateFrom.
        /// </summary>
        private SwingAnalysis(ITake take, TakeDataView dataView, KeyPoints keyPoints) {
            if (take == null) {
                throw new ArgumentNullException("take", "Use empty constructor instead.");
            }

            // PersonWeight stays 0 when the take has no force plate data.
            if (take.Data != null && take.Data.ForcePlate != null) {
                this.PersonWeight = take.Data.ForcePlate.PersonWeight;
            }
            this.DataView = dataView;
            this.GenerateFrom(take, keyPoints);
        }

        /// <summary>
        /// Installs the key points, which triggers the full recompute through the setter. It then
        /// merges any phase intervals already stored on the take and recomputes the facts. Any
        /// exception leaves KeyPoints, PhaseInfo and SwingFacts null.
        /// </summary>
        private void GenerateFrom(ITake take, KeyPoints keyPoints) {
            using (ProfilingHelper.Create()) {
                try {
                    lock (this._syncRoot) {
                        if (take == null) {
                            throw new ArgumentNullException("take", "Could not generate swing analysis");
                        }

                        if (keyPoints == null) {
                            throw new ArgumentNullException("keyPoints", "Could not generate swing analysis");
                        }

                        // The setter runs HandleKeyPointsChanged here, so PhaseInfo and, when a
                        // data view exists, SwingFacts are already built before the next lines.
                        this.KeyPoints = keyPoints;

                        if (this.KeyPoints == null) {
                            throw new Exception("Analysis of keypoints failed.");
                        }
                        // Taken before stored phases are applied, so key points later overwritten
                        // from take.Analysis differ from this snapshot.
                        this._initialKeyPoints = this.KeyPoints.Clone();

                        if (take.Analysis != null && take.Analysis.PhaseInfo != null) {
                            var tmpKp = this.KeyPoints;
                            // Assign phase time info to keypoints
                            try {
                                // Writes into the dictionary the handler just built. If the
                                // handler cleared or failed, the exception is caught below and
                                // only logged.
                                foreach (var kvp in take.Analysis.PhaseInfo) {
                                    this.PhaseInfo[kvp.Key] = kvp.Value;
                                    switch (kvp.Key) {
                                        case SwingPhases.TakeAwayPhase:
                                            // Stored intervals map back onto key points: take-away
                                            // start, TBS and impact as the down-swing bounds, and
                                            // relax start.
                                            tmpKp.StartOfTakeAway = kvp.Value.Start;
                                            break;
                                        case SwingPhases.DownSwingPhase:
                                            tmpKp.TBS = kvp.Value.Start;
                                            tmpKp.Impact = kvp.Value.End;
                                            break;
                                        case SwingPhases.RelaxPhase:
                                            tmpKp.StartOfRelax = kvp.Value.Start;
                                            break;
                                    }
                                }
                                // The edited points may now be out of order, so they are clamped
                                // first. Assigning through the setter reruns the handler whenever
                                // the reference differs, which rebuilds PhaseInfo from the clamped
                                // points and replaces the merged dictionary.
                                tmpKp = EnsureValidKeypoints(tmpKp);
                                this.KeyPoints = tmpKp;
                            } catch (Exception e) {
                                //silence this exception, it is expected to happen from time to time
                                Log.DALRETIX.Debug(e.ToString());
                            }


                            // Try to calculate facts data from keypoints and phase info.
                            this.SwingFacts = CalculateFacts(this.PhaseInfo,
                                                             this.KeyPoints,
                                                             this.DataView);

                            // When facts fail, _isSuccessful keeps whatever value the handler last
                            // gave it.
                            if (this.SwingFacts == null) {
                                return;
                            }

                            this._isSuccessful = true;
                        }
                    }
                }
                catch (Exception e) {
                    // Resetting to null makes the setter fire the handler once more before
                    // PhaseInfo and SwingFacts are nulled.
                    this.KeyPoints = null;
                    this.PhaseInfo = null;
                    this.SwingFacts = null;
                    Log.DALRETIX.Debug("Could not construct SwingAnalysis object from take. HardwareData was probably corrupt. " + e);
                }
            }
        }

        /// <summary>
        /// Sometimes we get keypoints which break the events outside of global timespan. 
        /// Fix that here.
        /// </summary>
        private static KeyPoints EnsureValidKeypoints(KeyPoints orig) {
            // Works on the result of Clone and returns it. The first four clamps bound every event
            // by the take's Start and End.
            var kp = orig.Clone();
            kp.StartOfTakeAway = kp.StartOfTakeAway.Clamp(kp.Start, kp.End);
            kp.TBS = kp.TBS.Clamp(kp.Start, kp.End);
            kp.Impact = kp.Impact.Clamp(kp.Start, kp.End);
            kp.StartOfRelax = kp.StartOfRelax.Clamp(kp.Start, kp.End);

            // Order matters: Impact is bounded by TBS and StartOfRelax, TBS is then bounded by
            // take-away and the new Impact, and take-away last by Start and the new TBS. Each step
            // uses values the earlier steps already bounded.
            kp.Impact = kp.Impact.Clamp(kp.TBS, kp.StartOfRelax);
            kp.TBS = kp.TBS.Clamp(kp.StartOfTakeAway, kp.Impact);
            kp.StartOfTakeAway = kp.StartOfTakeAway.Clamp(kp.Start, kp.TBS);

            return kp;
        }

        /// <summary>
        /// Detecting constructor. It returns early with _isSuccessful false, and with KeyPoints and
        /// PhaseInfo unset, when the data view or any of its required channels is missing or key
        /// point detection throws.
        /// </summary>
        private SwingAnalysis(ITake take, TakeDataView dataView) : this() {
            using (ProfilingHelper.Create()) {
                if (take == null) {
                    throw new ArgumentNullException("take", "Use empty constructor instead.");
                }

                if (take.Data != null && take.Data.ForcePlate != null) {
                    this.PersonWeight = take.Data.ForcePlate.PersonWeight;
                }
                this.DataView = dataView;
                if (this.DataView == null) {
                    this._isSuccessful = false;
                    return;
                }
                if (this.DataView.CenterOfPressure == null ||
                    this.DataView.SpinKick == null || 
                    this.DataView.AngularMomentum == null || 
                    this.DataView.AllChannels == null) {
                    return;
                }

                // Pass distribution data and spin kick data to keypoint analysis
                var keyPoints = CalculateKeyPoints(this.DataView.CenterOfPressure.DistributionAnalysis,
                                                   this.DataView.SpinKick,
                                                   this.DataView.AngularMomentum);

                if (keyPoints == null) {
                    return;
                }
                // Shares the same install-and-recompute path as the default constructor.
                this.GenerateFrom(take, keyPoints);
            }
        }
        #endregion

        #region Properties
        public double PersonWeight { get; private set; }

        /// <summary>
        /// Reads and writes go through the lock so a reader never sees a half-assigned reference
        /// from another thread.
        /// </summary>
        public SwingFacts SwingFacts {
            get {
                lock (this._syncRoot) {
                    return this._swingFacts;
                }
            }
            set {
                lock (this._syncRoot) {
                    this._swingFacts = value;
                }
            }
        }

        public TakeDataView DataView {
            get {
                lock (this._syncRoot) {
                    return this._dataView;
                }
            }
            private set {
                lock (this._syncRoot) {
                    this._dataView = value;
                }
            }
        }

        /// <summary>
        /// The getter reads without the lock. The setter swaps event subscriptions and recomputes
        /// under the lock.
        /// </summary>
        public KeyPoints KeyPoints {
            get {
                return this._keyPoints;
            }
            set {
                lock (this._syncRoot) {
                    // Assigning the same reference does nothing. This is also what ends the nested
                    // handler call started by Clear.
                    if (this._keyPoints == value) {
                        return;
                    }

                    // Detaching from the old object stops its later edits from recomputing this
                    // analysis.
                    if (this._keyPoints != null) {
                        this._keyPoints.KeyPointChanged -= this.HandleKeyPointsChanged;
                    }

                    this._keyPoints = value;
                    // The handler runs before the new object is subscribed, so changes raised
                    // during the recompute itself are not fed back in.
                    this.HandleKeyPointsChanged(this, new PropertyChangedEventArgs("KeyPoints"));

                    if (this._keyPoints != null) {
                        this._keyPoints.KeyPointChanged += this.HandleKeyPointsChanged;
                    }
                }
            }
        }

        /// <summary>
        /// Returns NoAnalysis without key points. A value equal to the snapshot is DefaultAnalysis
        /// when IsDefault holds and Automatic otherwise; any other value is Manual. StartOfRelax
        /// and other types throw ArgumentException.
        /// </summary>
        public KeyPointAnalysisStateEnum GetState(KeyPointTypes keyPoint) {
            lock (this._syncRoot) {
                if (this._keyPoints == null) {
                    return KeyPointAnalysisStateEnum.NoAnalysis;
                }
                switch (keyPoint) {
                    case KeyPointTypes.StartOfTakeAway:
                        return this._keyPoints.StartOfTakeAway == this._initialKeyPoints.StartOfTakeAway ? (this.IsDefault ? KeyPointAnalysisStateEnum.DefaultAnalysis : KeyPointAnalysisStateEnum.Automatic) : KeyPointAnalysisStateEnum.Manual;
                    case KeyPointTypes.TBS:
                        return this._keyPoints.TBS == this._initialKeyPoints.TBS ? (this.IsDefault ? KeyPointAnalysisStateEnum.DefaultAnalysis : KeyPointAnalysisStateEnum.Automatic) : KeyPointAnalysisStateEnum.Manual;
                    case KeyPointTypes.Impact:
                        return this._keyPoints.Impact == this._initialKeyPoints.Impact ? (this.IsDefault ? KeyPointAnalysisStateEnum.DefaultAnalysis : KeyPointAnalysisStateEnum.Automatic) : KeyPointAnalysisStateEnum.Manual;
                    default:
                        throw new ArgumentException("Not implemented.", "keyPoint");
                }
            }
        }

        /// <summary>
        /// Compares take-away, TBS and relax with GetDefaultKeyPoints, for example 1250, 2700 and
        /// 3600 ms. Impact is not part of the comparison. A null KeyPoints throws here.
        /// </summary>
        public Boolean IsDefault {
            get {
                lock (this._syncRoot) {
                    var defaultKeyPoints = SwingAnalysis.GetDefaultKeyPoints();
                    return this.KeyPoints.StartOfTakeAway == defaultKeyPoints.StartOfTakeAway
                        && this.KeyPoints.TBS == defaultKeyPoints.TBS
                        && this.KeyPoints.StartOfRelax == defaultKeyPoints.StartOfRelax;
                }
            }
        }

        public IDictionary<SwingPhases, TimeInterval> PhaseInfo {
            get {
                lock (this._syncRoot) {
                    return this._phaseInfo;
                }
            }

            private set {
                lock (this._syncRoot) {
                    this._phaseInfo = value;
                }
            }
        }
        /// <summary>
        /// The phase accessors use the dictionary indexer, so they throw KeyNotFoundException after
        /// Clear has emptied PhaseInfo, and NullReferenceException when it is null.
        /// </summary>
        public TimeInterval AddressPhase {
            get {
                lock (this._syncRoot) {
                    return this.PhaseInfo[SwingPhases.AddressPhase];
                }
            }
        }

        public TimeInterval TakeAwayPhase {
            get {
                lock (this._syncRoot) {
                    return this.PhaseInfo[SwingPhases.TakeAwayPhase];
                }
            }
        }

        public TimeInterval DownSwingPhase {
            get {
                lock (this._syncRoot) {
                    return this.PhaseInfo[SwingPhases.DownSwingPhase];
                }
            }
        }

        public TimeInterval FollowThroughPhase {
            get {
                lock (this._syncRoot) {
                    return this.PhaseInfo[SwingPhases.FollowThroughPhase];
                }
            }
        }

        public TimeInterval RelaxPhase {
            get {
                lock (this._syncRoot) {
                    return this.PhaseInfo[SwingPhases.RelaxPhase];
                }
            }
        }

        #endregion

        /// <summary>
        /// Central recompute, run for every key point assignment and every KeyPointChanged event.
        /// It goes from phases to facts to stance and sets _isSuccessful true only if each step
        /// succeeds.
        /// </summary>
        private void HandleKeyPointsChanged(object sender, PropertyChangedEventArgs e) {
            lock (this._syncRoot) {
                try {
                    // Cleared first so that any early return or exception leaves the analysis
                    // marked failed.
                    this._isSuccessful = false;

                    this.PhaseInfo = CalculatePhaseInfo(this.KeyPoints);
                    if (this.PhaseInfo == null) {
                        Log.DALRETIX.Debug("CalculatePhaseInfo failed! Clearing analysis..");
                        // Clear sets KeyPoints to null, which re-enters this handler. The nested
                        // CalculatePhaseInfo(null) returns null and calls Clear again, where the
                        // setter sees null equal to null and stops. The nested call schedules its
                        // own AnalysisChanged as well.
                        this.Clear();
                        return;
                    }

                    // re-analyze facts (only if data set exists and is not null)
                    if (this.DataView != null) {
                        this.SwingFacts = CalculateFacts(this.PhaseInfo,
                                                         this.KeyPoints,
                                                         this.DataView);
                    
                        if (this.SwingFacts == null) {
                            Log.DALRETIX.Debug("CalculateFacts failed! Clearing analysis..");
                            this.Clear();
                            return;
                        }
                    }
                    
                    // Keeps the pressure pad stance in step with the current take-away time.
                    this.UpdateStance();
                    this._isSuccessful = true;
                }
                finally {
                    // Runs in finally, so listeners hear about failures as well as successes. The
                    // task starts while the lock is still held, but the delegate can run on
                    // another thread.
                    Task.Factory.StartNew(() => {
                        try {
                            if (this.AnalysisChanged != null) {
                                this.AnalysisChanged();
                            }
                        } catch (Exception ex) {
                            Log.DALRETIX.Error("SwingAnalysis.HandleKeyPointsChanged(): Error in one of the analysis changed handlers: " + ex);
                        }
                    });
                }
            }
        }

        /// <summary>
        /// Does nothing unless the data view, key points and pressure pad all exist.
        /// </summary>
        private void UpdateStance() {
            if (this.DataView != null && this.KeyPoints != null && this.DataView.PressurePad != null) {
                this.DataView.PressurePad.SetStance(this.KeyPoints.StartOfTakeAway);
            }
        }

        /// <summary>
        /// Leaves an empty but non-null PhaseInfo and SwingFacts, so readers that only check for
        /// null keep working.
        /// </summary>
        private void Clear() {
            lock (this._syncRoot) {
                this.KeyPoints = null;
                this.PhaseInfo = new Dictionary<SwingPhases, TimeInterval>();
                this.SwingFacts = new SwingFacts();
            }
        }


        /// <summary>
        /// Fixed fallback key points used when detection fails and as the starting point for
        /// CalculateKeyPoints.
        /// </summary>
        public static KeyPoints GetDefaultKeyPoints() {
            return SwingAnalysis.GetDefaultKeyPoints(new KeyPoints.QRSTU {
                Q = TimeSpan.FromMilliseconds(2200),
                R = TimeSpan.FromMilliseconds(2700),
                S = TimeSpan.FromMilliseconds(3000),
                T = TimeSpan.FromMilliseconds(3050),
                U = TimeSpan.FromMilliseconds(3200),
            });
        }


        /// <summary>
        /// Sets QRSTU from the argument and then from fixed times. The event times are fixed too:
        /// take-away 1250 ms, TBS 2700 ms, impact 3000 ms and relax 3600 ms.
        /// </summary>
        private static KeyPoints GetDefaultKeyPoints(KeyPoints.QRSTU qrstu) {
            var keyPoints = new KeyPoints();
            
            keyPoints.SetQRSTU(qrstu.Q, qrstu.R, qrstu.S, qrstu.T, qrstu.U);
            keyPoints.SetQRSTU(TimeSpan.FromMilliseconds(2200), TimeSpan.FromMilliseconds(2700), TimeSpan.FromMilliseconds(3000), TimeSpan.FromMilliseconds(3050), TimeSpan.FromMilliseconds(3200));

            keyPoints.StartOfTakeAway = TimeSpan.FromMilliseconds(1250);
            keyPoints.TBS = TimeSpan.FromMilliseconds(2700);
            keyPoints.Impact = SwingAnalysis.TimeOfImpact;
            keyPoints.StartOfRelax = SwingAnalysis.TimeOfRelax;
            
            return keyPoints;

        }

        /// <summary>
        /// Also the upper limit for a take-away time found from spin kick data in
        /// FindAddressInterval.
        /// </summary>
        private static readonly TimeSpan TimeOfImpact = TimeSpan.FromMilliseconds(3000);

        /// <summary>
        /// Also the start of the fixed relax interval returned by GetRelaxInterval.
        /// </summary>
        private static readonly TimeSpan TimeOfRelax = TimeSpan.FromMilliseconds(3600);

        /// <summary>
        /// Returns null, not a failed instance, when the default key points do not produce a
        /// successful analysis.
        /// </summary>
        private static SwingAnalysis GetDefault(ITake take, TakeDataView dataView) {
            var result = new SwingAnalysis(take, dataView, GetDefaultKeyPoints());

            if (!result._isSuccessful) {
                return null;
            }

            return result;
        }

        /// <summary>
        /// Like the overload above, but passes the QRSTU of an earlier failed attempt into the
        /// default key points.
        /// </summary>
        private static SwingAnalysis GetDefault(ITake take, TakeDataView dataView, KeyPoints.QRSTU qrstu) {
            var result = new SwingAnalysis(take, dataView, GetDefaultKeyPoints(qrstu));

            if (!result._isSuccessful) {
                return null;
            }

            return result;
        }

        /// <summary>
        /// Entry point. Missing hardware data gives a default analysis, a failed detection gives a
        /// default one, and any exception gives null after logging. Only a null take throws.
        /// </summary>
        public static SwingAnalysis Create(ITake take, 
                                           AnalysisSettings analysisSettings,
                                           DebugSettings debugSettings,
                                           PressurePadSettings pressurePadSettings) {
            if (take == null) {
                throw new ArgumentNullException("take", "Can't analyze a null take.");
            }

            using (ProfilingHelper.Create("SwingAnalysis.Create")) {
                Log.DALRETIX.Info("Analyzing take.");

                try {
                    var dataView = TakeDataView.Create(analysisSettings,
                                                     debugSettings,
                                                     pressurePadSettings,
                                                     take);
                    //Don't even try to proceed with no analog data
                    if (dataView == null) {
                        Log.DALRETIX.Info("No hardware data, using default analysis.");
                        // The data view is passed as null, so the handler skips fact calculation
                        // on this path.
                        return GetDefault(take, null);
                    }

                    // Detection runs inside the constructor; _isSuccessful reports the outcome.
                    var newAnalysis = new SwingAnalysis(take, dataView);
                    if (!newAnalysis._isSuccessful) {
                        Log.DALRETIX.Info("Swing analysis failed, using default analysis.");
                        // A null KeyPoints means detection never produced points or GenerateFrom
                        // threw, so there is no QRSTU to reuse.
                        if (newAnalysis.KeyPoints == null) {
                            Log.DALRETIX.Debug("SwingAnalysis.Create(): Using default analysis when KeyPoints == null.");
                            return GetDefault(take, dataView);
                        }
                        Log.DALRETIX.Debug("SwingAnalysis.Create(): Using default analysis with already calculated KeyPoints");
                        // Reuses the QRSTU of the failed attempt and default values for everything
                        // else.
                        return GetDefault(take, dataView, newAnalysis.KeyPoints.GetQRSTU());
                    }

                    return newAnalysis;
                }
                catch (Exception e) {
                    // Errors are logged at Error level here, unlike the Debug logging inside the
                    // analysis steps.
                    Log.DALRETIX.Error("Error creating SwingAnalysis. " + e);
                    return null;
                }
            }
        }

        /// <summary>
        /// Turns key points into eight intervals: the five sequential phases plus whole take, start
        /// to impact, and impact to end. It returns null on null input, TBS after impact, any
        /// negative duration or any exception.
        /// </summary>
        private static IDictionary<SwingPhases, TimeInterval> CalculatePhaseInfo(KeyPoints keyPoints) {
            // Bail if keyPoints is null
            if (keyPoints == null) {
                return null;
            }

            try {
                var result = new Dictionary<SwingPhases, TimeInterval>();

                var startTime = keyPoints.Start;
                var takeAwayTime = keyPoints.StartOfTakeAway;
                var tbsTime = keyPoints.TBS;
                var impactTime = keyPoints.Impact;
                var relaxTime = keyPoints.StartOfRelax;
                var endTime = keyPoints.End;

                // This local Clamp bounds each time to the take's Start and End but does not order
                // the events against each other.
                Clamp(ref impactTime, startTime, endTime);
                Clamp(ref takeAwayTime, startTime, endTime);
                Clamp(ref tbsTime, startTime, endTime);
                Clamp(ref relaxTime, startTime, endTime);

                // Example: TBS 3100 ms and impact 3000 ms returns null, and the handler then
                // clears the analysis.
                if (impactTime < tbsTime) {
                    Log.DALRETIX.Debug("Top of Back Swing was figured to be after time of impact. This is impossible.");
                    return null;
                }
                // Example: impact 3700 ms and relax 3600 ms sets relax to 3700, so follow-through
                // has zero length and relax runs from 3700 to the end.
                if (relaxTime < impactTime) {
                    Log.DALRETIX.Debug("relaxTime < impactTime: Because relax time is not shown in GUI and its value is hard coded, it is possible for Impact bookmark to be dragged past it. To avoid this we simply set relax to impact in this case. Should be fixed later!");
                    relaxTime = impactTime;
                }

                // The five sequential phases share their bounds, so together they span Start to
                // End without gaps.
                var adressInterval = new TimeInterval(startTime, takeAwayTime);
                var takeAwayInterval = new TimeInterval(takeAwayTime, tbsTime);
                var downSwingInterval = new TimeInterval(tbsTime, impactTime);
                var followThroughInterval = new TimeInterval(impactTime, relaxTime);
                var relaxInterval = new TimeInterval(relaxTime, endTime);

                var briteTixInterval = new TimeInterval(startTime, endTime);
                var backSwingInterval = new TimeInterval(startTime, impactTime);
                var fromTimeOfImpactToTheEndInterval = new TimeInterval(impactTime, endTime);

                result.Add(SwingPhases.AddressPhase, adressInterval);
                result.Add(SwingPhases.TakeAwayPhase, takeAwayInterval);
                result.Add(SwingPhases.DownSwingPhase, downSwingInterval);
                result.Add(SwingPhases.FollowThroughPhase, followThroughInterval);
                result.Add(SwingPhases.RelaxPhase, relaxInterval);
                result.Add(SwingPhases.BriteTix, briteTixInterval);
                result.Add(SwingPhases.BackSwing, backSwingInterval);
                result.Add(SwingPhases.FromTimeOfImpactToTheEnd, fromTimeOfImpactToTheEndInterval);

                // Rejects the whole map if any interval reports a negative Duration, so events out
                // of order can still abort here.
                foreach (var kvp in result) {
                    if (kvp.Value.Duration < TimeSpan.Zero) {
                        Log.DALRETIX.Debug("Could not properly identify " + kvp.Key + " phase. Aborting swing analysis.");
                        return null;
                    }
                }

                return result;
            }
            catch (Exception e) {
                Log.DALRETIX.Debug("Could not find all phases. " + e);
                return null;
            }
        }

        /// <summary>
        /// Example: time 4000, start 0 and end 3500 gives 3500. If start exceeds end, the result is
        /// always end, because the second check runs last.
        /// </summary>
        private static void Clamp(ref TimeSpan time, TimeSpan start, TimeSpan end) {
            if (time < start) {
                time = start;
            }
            if (time > end) {
                time = end;
            }
        }

        /// <summary>
        /// Returns default key points with each event replaced by its detected value where
        /// detection succeeds. Impact is never assigned here. Any exception returns null.
        /// </summary>
        private static KeyPoints CalculateKeyPoints(
                                    IList<AnalyzeInfo2D> cogPercentData,
                                    SpinKickView spinKickData,
                                    AngularMomentumView momentumData) {
            try {
                var keyPoints = GetDefaultKeyPoints();

                Log.DALRETIX.Debug("Analyzing address phase.");
                var address = FindAddressInterval(cogPercentData, spinKickData);
                if (!address.HasValue || address.Value.Duration <= TimeSpan.Zero) {
                    Log.DALRETIX.Debug("Could not find addressPhase interval");
                }
                else {
                    Log.DALRETIX.Debug("Address phase identified as " + address.Value);
                    // The end of the address phase becomes the start of take-away.
                    keyPoints.StartOfTakeAway = address.Value.End;
                }


                // GetRelaxInterval always yields 3600 to 5000 ms, so StartOfRelax is set to
                // TimeOfRelax.
                var relax = GetRelaxInterval(cogPercentData);
                if (!relax.HasValue || relax.Value.Duration <= TimeSpan.Zero) {
                    Log.DALRETIX.Debug("Could not find relax phase interval");
                }
                else {
                    Log.DALRETIX.Debug("Relax phase identified as " + relax.Value);
                    keyPoints.StartOfRelax = relax.Value.Start;
                }


                // TBS detection needs the QRSTU result, so a failed QRSTU also leaves the default
                // TBS of 2700 ms.
                var qrstu = AnalyzeQRSTU.Analyze(momentumData);
                if (qrstu == null) {
                    Log.DALRETIX.Debug("Failed to analyze QRSTU and TBS.");
                }
                else {
                    Log.DALRETIX.Debug("QRSTU successfully identified.");
                    keyPoints.SetQRSTU(qrstu.Q, qrstu.R, qrstu.S, qrstu.T, qrstu.U);

                    var tbs = AnalyzeTBS.Analyze(momentumData, keyPoints.GetQRSTU());
                    if (tbs == null) {
                        Log.DALRETIX.Debug("Analysis of TBS failed.");
                    }
                    else {
                        Log.DALRETIX.Debug("TBS successfully identified.");
                        keyPoints.TBS = tbs.TBS;
                    }
                }

                return keyPoints;
            }
            catch (Exception e) {
                Log.DALRETIX.Debug("Could not calculate key points. " + e);
                return null;
            }
        }


        #region Key points

        /// <summary>
        /// Reads the field without locking. It throws NullReferenceException when there are no key
        /// points and NotSupportedException for StartOfRelax.
        /// </summary>
        public TimeSpan GetKeyPointTime(KeyPointTypes type) {
            switch (type) {
                case KeyPointTypes.StartOfTakeAway:
                    return this._keyPoints.StartOfTakeAway;
                case KeyPointTypes.TBS:
                    return this._keyPoints.TBS;
                case KeyPointTypes.Impact:
                    return this._keyPoints.Impact;
                default:
                    throw new NotSupportedException("KeyPointType: " + type + " not found");
            }
        }
        #endregion

        #region  New code

        /// <summary>
        /// Computes tempo and rhythm from the take-away and down-swing durations, then facts for
        /// every SwingPhases value. It returns null on null input or any exception, including a
        /// phase missing from the map.
        /// </summary>
        private static SwingFacts CalculateFacts(
                                    IDictionary<SwingPhases, TimeInterval> phases,
                                    KeyPoints keyPoints,
                                    TakeDataView dataView) {

            if (phases == null || keyPoints == null || dataView == null) {
                return null;
            }

            try {
                // With defaults, take-away is 1250 to 2700 ms, which is 1450 ms, and down-swing is
                // 2700 to 3000 ms, which is 300 ms. Tempo is 1750 and rhythm is
                // Math.Round(300/1450, 2) = 0.21.
                TimeSpan takeBackDuration = phases[SwingPhases.TakeAwayPhase].Duration;
                TimeSpan backSwingDuration = phases[SwingPhases.DownSwingPhase].Duration;

                // Rhythm uses double division, so a zero take-away duration gives infinity or NaN
                // instead of throwing.
                var facts = new SwingFacts {
                    Tempo = (int)(takeBackDuration.TotalMilliseconds + backSwingDuration.TotalMilliseconds),
                    Rhythm = Math.Round((double)backSwingDuration.TotalMilliseconds / takeBackDuration.TotalMilliseconds, 2),
                    SpinKickDelay = TimeSpan.Zero
                };


                // Iterates the enum, not the map, so every enum value needs an entry or the
                // indexer throws and the facts become null.
                foreach (SwingPhases phase in Enum.GetValues(typeof(SwingPhases))) {
                    TimeInterval interval = phases[phase];
                    var intervalFacts = new IntervalFacts();
                    // Without pressure or momentum data, each phase still gets an IntervalFacts
                    // entry with default values.
                    if (
                        dataView.CenterOfPressure != null &&
                        dataView.AngularMomentum != null
                    ) {
                        var percents = dataView.CenterOfPressure.DistributionAnalysis;
                        if (!percents.IsNullOrEmpty()) {

                            WeightDistribution maxWeightDistribution =
                                            SwingFactsHelper.GetMaxWeightDistribution(percents, interval);

                            intervalFacts.MaxWeightDistributionLeft = maxWeightDistribution.LeftFoot;
                            intervalFacts.MaxWeightDistributionRight = maxWeightDistribution.RightFoot;
                            intervalFacts.MaxWeightDistributionHeel = maxWeightDistribution.Heel;
                            intervalFacts.MaxWeightDistributionToe = maxWeightDistribution.Toe;

                            intervalFacts.TotalXShift = SwingFactsHelper.GetTotalXShift(dataView.AngularMomentum.FX, interval);
                            intervalFacts.TotalYShift = SwingFactsHelper.GetTotalYShift(dataView.AngularMomentum.FY, interval);

                            intervalFacts.Smoothness1 = SwingFactsHelper.GetSmoothness1(percents, interval);
                            intervalFacts.Smoothness2 = SwingFactsHelper.GetSmoothness2(percents, interval);
                            intervalFacts.Smoothness3 = SwingFactsHelper.GetSmoothness3(percents, interval);
                        }
                    }
                    // The indexer overwrites rather than adds, so a repeated phase value cannot
                    // throw here.
                    facts.Intervals[phase] = intervalFacts;
                }

                return facts;
            }
            catch (Exception e) {
                Log.DALRETIX.Debug("Could not calculate swing facts. " + e);
                return null;
            }
        }

        /// <summary>
        /// Combines two estimates of the address phase: one from centre-of-pressure data through
        /// AnalyzeAddress, and an end time from spin kick data. It returns null when both fail or
        /// any input is empty.
        /// </summary>
        private static TimeInterval? FindAddressInterval(IList<AnalyzeInfo2D> cogPercentData,
                                                         SpinKickView skData) {
            //if null, return
            if (cogPercentData == null || cogPercentData.Count == 0) {
                return null;
            }

            if (skData == null || skData.SpinKick.Count == 0 || skData.StancelessSpinKick.Count == 0) {
                return null;
            }

            var points = skData.SpinKick;
            // The spin kick signal is smoothed with a Savitzky-Golay filter, window argument 11,
            // before peaks are searched.
            var smoothen = points.ToPoints().SmoothBySavitzkyGolay(11);
            var unit = skData.SpinKick.FirstElement.Unit;

            var skAnalysis = AnalysisHelper.CalculateAnalysisData(smoothen.ToTimeSamples(), unit);

            if (skAnalysis == null || skAnalysis.Count == 0) {
                return null;
            }


            // The end of address is the local top just before the first negative peak that matches
            // the search arguments. With no peak or no top, skEndTime stays null.
            var pkInfo = skAnalysis.FindFirstNegativePeak(TimeSpan.FromMilliseconds(300), TimeSpan.FromMilliseconds(1000), 2, 50);
            var skEndTime = (TimeSpan?)null;
            if (pkInfo != null) {
                var downturn = skAnalysis.FindLocalTopBefore(pkInfo.Time);
                if (downturn != null) {
                    skEndTime = downturn.Time;
                }
                //SwingAnalysis should never output a Takeaway keypoint after Impact.
                if (skEndTime >= TimeOfImpact) {
                    Log.DALRETIX.Debug("Invalid address phase end time found by spin kick data.");
                    skEndTime = null;
                }
            }

            var addressPhase = new AnalyzeAddress(cogPercentData);
            var cogInterval = addressPhase.GetComputedInterval();
            // Case 1: COG gives nothing or a zero-length interval. The spin kick end is used with
            // the first spin kick sample as start.
            if (!cogInterval.HasValue || cogInterval.Value.Duration == TimeSpan.Zero) {
                if (skEndTime != null) {
                    Log.DALRETIX.Debug("Using only spin kick data to identify address phase.");
                    return new TimeInterval(skData.SpinKick.FirstElement.Time, skEndTime.Value);
                }
                else {
                    Log.DALRETIX.Debug("Both COG and Spin Kick analysises failed.");
                    return null;
                }
            }
            //if we get this far, cogInterval is not null
            else if (skEndTime == null) {
                Log.DALRETIX.Debug("Could not identify Address phase from Spin Kick data. Using COG.");
                return cogInterval;
            }
            else {
                Log.DALRETIX.Debug("Combining both COG and Spin Kick data anlysis to identify Address phase.");
                Log.DALRETIX.Debug("Take Away phase successfully identified using Spin Kick data.");

                // Case 3: TimeInterval is a struct, so the copy takes the COG start and the spin
                // kick end without changing cogInterval.
                var interval = cogInterval.Value;
                interval.End = skEndTime.Value;
                return interval;
            }
        }


        private static TimeInterval? GetRelaxInterval(IList<AnalyzeInfo2D> cogPercentData) {
            return new TimeInterval(SwingAnalysis.TimeOfRelax, TimeSpan.FromMilliseconds(5000));
        }
        #endregion

        #region Cloning
        /// <summary>
        /// The new instance shares the DataView and the _initialKeyPoints reference and gets cloned
        /// SwingFacts and key points plus a copied phase map.
        /// </summary>
        public SwingAnalysis Clone() {
            lock (this._syncRoot) {
                var newSwingAnalysis = new SwingAnalysis {
                    DataView = this.DataView,
                    PersonWeight = this.PersonWeight,
                    _initialKeyPoints = this._initialKeyPoints,
                    _isSuccessful = this._isSuccessful,
                    PhaseInfo = new Dictionary<SwingPhases, TimeInterval>()
                };

                if (this.SwingFacts != null) {
                    newSwingAnalysis.SwingFacts = this.SwingFacts.Clone();
                }
                if (this._keyPoints != null) {
                    // Assigning the field directly skips the setter, so the clone is not
                    // subscribed to KeyPointChanged and edits on its key points do not recompute
                    // it.
                    newSwingAnalysis._keyPoints = this._keyPoints.Clone();
                }
                // Entries are copied into a new dictionary, so later phase rebuilds on either
                // instance do not affect the other's map.
                foreach (KeyValuePair<SwingPhases, TimeInterval> kvp in this.PhaseInfo) {
                    newSwingAnalysis.PhaseInfo.Add(kvp.Key, kvp.Value);
                }

                return newSwingAnalysis;
            }
        }
        #endregion
    }
}
