/*
 * Builds the set of analysis views for one recorded take from whatever force plate, pressure pad
 * and launch monitor data it holds. Create checks which sources actually contain data and builds
 * the pressure pad view first, because its base stance feeds the spin kick and centre of pressure
 * views. The centre of pressure view uses force plate data when it is present and pressure pad
 * samples alone when it is not. Create returns null when there is no take or data, no usable
 * hardware data, or an exception. Afterwards, a stance change raised by the pressure pad view
 * rebuilds CenterOfPressure using the stored settings and motion plate version.
 */
using System;
using TelnoRen.Collect.HardwareVersions;
using TelnoRen.Common;
using TelnoRen.Common.Interfaces;
using TelnoRen.Common.Units;
using TelnoRen.Model.DataComputation.Stance;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.ProgramSettings.Hardware;
using TelnoRen.Services.Logging;
using TelnoRen.Utilities;

namespace TelnoRen.Model.DataComputation.DataViews
{
    public class TakeDataView
    {
        #region [ Constructor ]

        /// <summary>
        /// Kept so that UpdateCOGPercentages can rebuild the centre of pressure with the same
        /// settings after Create has returned.
        /// </summary>
        private readonly AnalysisSettings _analysisSettings;

        #endregion

        #region [ Public Properties ]

        public ChannelsView AllChannels { get; private set; }
        public AngularMomentumView AngularMomentum { get; private set; }
        public SpinKickView SpinKick { get; private set; }
        public LaunchMonitorView LaunchMonitorAnalysis { get; private set; }
        public ILaunchMonitorData LaunchMonitor { get; private set; }
        public CentreOfGravityView CenterOfPressure { get; private set; }

        private PressurePadView _pressurePad;
        public PressurePadView PressurePad
        {
            get
            {
                return _pressurePad;
            }

            // Detaches the handler from the previous view before attaching it to the new one, so a
            // replaced view no longer drives updates here and the handler is never attached twice;
            // null is accepted and leaves nothing attached.
            private set
            {
                if (_pressurePad != null)
                {
                    _pressurePad.StanceChanged -= PressurePadStanceChanged;
                }

                _pressurePad = value;

                if (_pressurePad != null)
                {
                    _pressurePad.StanceChanged += PressurePadStanceChanged;
                }
            }
        }

        private void PressurePadStanceChanged(IStanceInfo stance)
        {
            UpdateCOGPercentages(stance);
        }

        /// <summary>
        /// Raw version number from the take; UpdateCOGPercentages resolves it to specifications
        /// again on each stance change.
        /// </summary>
        public int MotionPlateVersion { get; private set; }

        private static ITake _take;

        #endregion

        /// <summary>
        /// Does nothing unless both a centre of pressure view and a pressure pad view exist;
        /// otherwise CenterOfPressure is replaced by the view UpdateBaseStance returns for the new
        /// base stance.
        /// </summary>
        private void UpdateCOGPercentages(IStanceInfo newBaseStance)
        {
            if (CenterOfPressure != null && _pressurePad != null)
            {
                MotionPlateVersion mpSpecs = MotionPlateSpecifications.GetFromVersionNumber(MotionPlateVersion);
                CenterOfPressure = CentreOfGravityView.UpdateBaseStance(_analysisSettings,
                                                                        CenterOfPressure,
                                                                        mpSpecs,
                                                                        newBaseStance);
            }
        }

        /// <summary>
        /// Private, so instances come only from Create.
        /// </summary>
        private TakeDataView(AnalysisSettings analysisSettings)
        {
            _analysisSettings = analysisSettings;
        }

        #region [ Public Methods ]

        /// <summary>
        /// True only when all four force plate views exist; a take with pressure pad data alone
        /// gives false even though CenterOfPressure can still be set.
        /// </summary>
        public bool IsForcePlateOK
        {
            get
            {
                return AllChannels != null &&
                    AngularMomentum != null &&
                    SpinKick != null &&
                    CenterOfPressure != null;
            }
        }

        public bool IsPressurePadOK
        {
            get
            {
                return (PressurePad != null);
            }
        }

        /// <summary>
        /// Applies the same test that Create uses to decide whether to build LaunchMonitorAnalysis.
        /// </summary>
        public bool IsLaunchMonitorOK
        {
            get
            {
                return LaunchMonitor != null && LaunchMonitor.StrokeData != null;
            }
        }

        #endregion [ Public Methods ]

        /// <summary>
        /// Returns null in three cases: no take or take data, no source with usable data, or any
        /// exception during construction.
        /// </summary>
        public static TakeDataView Create(AnalysisSettings analysisSettings,
                                          DebugSettings debugSettings,
                                          PressurePadSettings pressurePadSettings,
                                          ITake take)
        {
            // Stored in a static field shared by all instances, even when the take is null and no
            // view is returned.
            _take = take;

            using (var profile = ProfilingHelper.Create("TakeDataView.Create", true))
            {
            try
            {
                if (take == null || take.Data == null)
                {
                    return null;
                }

                IForcePlateData forcePlate = take.Data.ForcePlate;
                ILaunchMonitorData launchMonitor = take.Data.LaunchMonitor;
                TelnoRen.Collect.Interfaces.IPressureData pressurePad = take.Data.PressurePad;

                // A source counts as present only with at least one sample, so an empty force
                // plate or pressure pad is treated like a missing one.
                var forcePlateOK = forcePlate != null && forcePlate.Count > 0;
                var pressurePadOK = pressurePad != null && pressurePad.Count > 0;
                var launchMonitorOK = launchMonitor != null && launchMonitor.StrokeData != null;

                Log.Model.Info("Creating data view from take.");

                MotionPlateVersion motionPlate = MotionPlateSpecifications.GetFromVersionNumber(take.Data.MotionPlateVersion);

                // If every source is absent there is nothing to build, so null is returned before
                // any view is created.
                if (!forcePlateOK && !pressurePadOK && !launchMonitorOK)
                {
                    Log.Model.Info("No hardware data in take.");
                    return null;
                }

                LogAvailableDataInfo(take, motionPlate, forcePlateOK, launchMonitorOK, pressurePadOK);

                PressurePadView pressurePadView;
                using (ProfilingHelper.Create("PPData", false))
                {
                    if (pressurePadOK)
                    {
                        // The custom filter is written onto the pressure data itself before the
                        // view is created, so the new view is built with that filter.
                        if (debugSettings.UseCustomPressurePadFilterForPlayback)
                        {
                            pressurePad.FilterParameters = pressurePadSettings.GetCustomFilterSettings(pressurePadSettings.FilterType);
                            pressurePad.FilterType = pressurePadSettings.FilterType;
                        }
                        pressurePadView = PressurePadView.Create(pressurePad, motionPlate);
                    }
                    else
                    {
                        pressurePadView = null;
                    }
                }

                // Null when there is no pressure pad view; it is still passed to SpinKickView and
                // CentreOfGravityView.
                var baseStance = pressurePadView != null ? pressurePadView.BaseStance : null;

                ChannelsView allChannels = null;
                CentreOfGravityView centerOfPressure = null;
                SpinKickView spinKick = null;
                AngularMomentumView angularMomentum = null;
                LaunchMonitorView launchMonitorAnalysis = null;

                if (forcePlateOK)
                {
                    using (ProfilingHelper.Create("FPData", false))
                    {
                        allChannels = ChannelsView.Create(forcePlate);
                        spinKick = SpinKickView.Create(motionPlate, forcePlate, baseStance, take.Data.IsLinks);
                        angularMomentum = AngularMomentumView.Create(motionPlate, forcePlate, take.Data.IsLinks);    
                    }
                }

                // A centre of pressure view exists only when there is pressure pad data; force
                // plate data, when present, is combined with the pad samples.
                if (pressurePadView != null)
                {
                    if (forcePlateOK)
                    {
                        centerOfPressure = CentreOfGravityView.CreateFromMotionPlateData(analysisSettings,
                                                                                         motionPlate,
                                                                                         forcePlate,
                                                                                         baseStance,
                                                                                         pressurePadView.Samples,
                                                                                         take.Data.IsLinks);
                    }
                    else
                    {
                        centerOfPressure = CentreOfGravityView.CreateFromPressurePlateData(analysisSettings,
                                                                                           motionPlate,
                                                                                           baseStance,
                                                                                           pressurePadView.Samples);
                    }
                }

                if (launchMonitorOK)
                {
                    launchMonitorAnalysis = LaunchMonitorView.Create(launchMonitor, take.Data.IsLinks);
                }

                // Setting PressurePad in the initializer runs its setter, which subscribes this
                // view to stance changes.
                var view = new TakeDataView(analysisSettings)
                {
                    MotionPlateVersion = take.Data.MotionPlateVersion,
                    AllChannels = allChannels,
                    AngularMomentum = angularMomentum,
                    CenterOfPressure = centerOfPressure,
                    LaunchMonitor = launchMonitor,
                    LaunchMonitorAnalysis = launchMonitorAnalysis,
                    PressurePad = pressurePadView,
                    SpinKick = spinKick
                };
                return view;
            }
            catch (Exception ex)
            {
                Log.Model.Error("Could not analyze take. " + ex);
                return null;
            }
            }
        }

        /// <summary>
        /// Writes one log line naming the hardware present and, when video exists, one naming each
        /// clip; for example, force plate and launch monitor data without a pressure pad give
        /// "FP(version), LM(device), ".
        /// </summary>
        private static void LogAvailableDataInfo(ITake take, MotionPlateVersion mpSpecs, bool fpDataOK, bool lmDataOK, bool ppDataOK)
        {

            var text = new System.Text.StringBuilder();
            // Force plate and pressure pad together are logged as the motion plate version; a
            // single one of them is logged as its own version.
            if (fpDataOK && ppDataOK)
                text.AppendFormat("MP({0}), ", mpSpecs.Version);
            else if (fpDataOK)
                text.AppendFormat("FP({0}), ", mpSpecs.ForcePlate.Version);
            else if (ppDataOK)
                text.AppendFormat("PP({0}), ", mpSpecs.PressurePad.Version);

            if (lmDataOK)
                text.AppendFormat("LM({0}), ", take.Data.LaunchMonitor.DeviceType.ToString());

            Log.Model.Info("TakeDataView.Create(): Hardware data: " +text);

            if (take.Data.Video != null)
            {
                var videoText = new System.Text.StringBuilder();
                // Clips are numbered from 1 in the order the video collection enumerates them.
                int i = 1;
                foreach (var clip in take.Data.Video)
                {
                    videoText.Append("Video #" + i + " (" + clip.Name + "), ");
                    i++;
                }
                Log.Model.Info("TakeDataView.Create(): Video clips: " + videoText);
            }
        }

        
    }
}
