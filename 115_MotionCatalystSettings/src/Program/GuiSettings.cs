using MelraLin.Collect.Core.Video;
using MelraLin.MotionCatalyst.DomainModel.Analysis;
using MelraLin.MotionCatalyst.DomainModel.Video;
using CameraAngleEnum = MelraLin.MotionCatalyst.DomainModel.Video.CameraAngleEnum;
using MotionCatalyst.Settings.Gui;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace MotionCatalyst.Settings.Program
{
    /// <summary>
    /// Persisted per-user GUI preferences; the constructor sets the defaults used when a value is
    /// absent from the saved file.
    /// </summary>
    [Serializable]
    public class GuiSettings : SettingsFile<GuiSettings>
    {
        // Keep the old name as an XML attribute for backwards compatibility
        [XmlAttribute("ViewMode")]
        public ViewMode ViewModePlayback { get; set; }
        public ViewMode ViewModeBuffering { get; set; }
        public WeightShiftDataBoxSettings WeightShiftDataBox { get; set; }
        public GuiLayout Layout { get; set; }
        public bool AnalysisModeFillViewPort { get; set; }
        public bool HighlightPhasesInGraphs { get; set; }

        public StanceDetailsDisplayMode PressureAndStanceStanceDetailsDisplayMode { get; set; }

        /// <summary>
        /// Defaults to 1000, so motion-capture joint traces span one second.
        /// </summary>
        public int MoCapJointTraceSpanMilliseconds { get; set; }

        public GuiSettings()
        {
            HighlightPhasesInGraphs = false;
            ViewModePlayback = ViewMode.SingleSwing;
            ViewModeBuffering = ViewMode.SingleSwing;
            WeightShiftDataBox = new WeightShiftDataBoxSettings();
            Layout = new GuiLayout();
            VideoZoomMode = VideoZoomModeEnum.ZoomFit;
            PressureAndStanceStanceDetailsDisplayMode = StanceDetailsDisplayMode.LockToFirstPhase;
            MoCapJointTraceSpanMilliseconds = 1000;
            CaptureStateIndicatorExpanded = true;
            CaptureStateIndicatorShowTechnicalDetails = false;
            ReopenLastStudent = false;
            RestoreStackContents = false;
            ReopenLastTake = false;
        }

        public VideoZoomModeEnum VideoZoomMode { get; set; }

        /// <summary>
        /// Saved orderings per handedness and angle combination; the extension methods below keep
        /// at most one entry per key.
        /// </summary>
        public List<AngleOrderingPreference> SpecificAngleOrderings { get; set; } = new List<AngleOrderingPreference>();

        public List<HeuristicDisplayState> HeuristicDisplayStates { get; set; } = new List<HeuristicDisplayState>();

        public FilterModeLevel CameraFiltersViewMode { get; set; }
        public CameraHardwareSettingsLevel CameraHardwareSettingsViewMode { get; set; }

        /// <summary>
        /// When true, the capture-state indicator is expanded on launch.
        /// </summary>
        public bool CaptureStateIndicatorExpanded { get; set; }

        /// <summary>
        /// When true, the capture-state indicator shows its technical details on launch.
        /// </summary>
        public bool CaptureStateIndicatorShowTechnicalDetails { get; set; }

        /// <summary>
        /// When true, startup reopens the last student the user worked with
        /// (recorded on <see cref="LastStudentId"/>).
        /// </summary>
        public bool ReopenLastStudent { get; set; }

        /// <summary>
        /// When true, the stack contents are restored.
        /// </summary>
        public bool RestoreStackContents { get; set; }

        /// <summary>
        /// When true, the last take (recorded on <see cref="LastTakeId"/>) is reopened.
        /// </summary>
        public bool ReopenLastTake { get; set; }

        /// <summary>
        /// Id of the last student the user worked with.
        /// </summary>
        public int? LastStudentId { get; set; }

        /// <summary>
        /// Id of the last take the user worked with.
        /// </summary>
        public int? LastTakeId { get; set; }

        /// <summary>
        /// Global default camera angle order for right-handed swings
        /// </summary>
        [XmlArray("DefaultVideoAnglesOrder")]
        [XmlArrayItem("CameraAngleEnum")]
        public CameraAngleEnum[] DefaultVideoAnglesOrder { get; set; }

        /// <summary>
        /// Global default camera angle order for left-handed swings
        /// </summary>
        [XmlArray("DefaultVideoAnglesOrderLeftHanded")]
        [XmlArrayItem("CameraAngleEnum")]
        public CameraAngleEnum[] DefaultVideoAnglesOrderLeftHanded { get; set; }

        public class WeightShiftDataBoxSettings
        {
            public WeightShiftDataBoxSettings()
            {
                ShowCopPerFoot = true;
                ShowIndividualFootCopPath = true;
                ShowCombinedCopPath = true;
                MaxTrailDurationMS = 250;
                SnapColorLevels = 100;
            }

            public int MaxTrailDurationMS { get; set; }
            public bool ShowCopPerFoot { get; set; }
            public bool ShowIndividualFootCopPath { get; set; }
            public bool ShowCombinedCopPath { get; set; }
            public int SnapColorLevels { get; set; }
            public float UseColorSnapping { get; set; }
        }
    }

    /// <summary>
    /// Helper methods for GuiSettings related to camera angle ordering
    /// </summary>
    public static class GuiSettingsExtensions
    {
        /// <summary>
        /// Save a specific ordering for a combination of angles and hand orientation
        /// </summary>
        public static void SaveSpecificOrdering(this GuiSettings settings,
            bool isLeftHanded,
            CameraAngleEnum[] availableAngles,
            CameraAngleEnum[] preferredOrder)
        {
            // A null or empty input leaves the saved orderings untouched.
            if (availableAngles == null || preferredOrder == null || availableAngles.Length == 0)
                return;

            // Validate that preferredOrder contains all availableAngles (plus possibly more)
            var validatedOrder = ValidatePreferredOrder(availableAngles, preferredOrder);

            // The key combines handedness with an id generated from the available angles, so left-
            // and right-handed preferences for the same angles are stored apart.
            var key = new AngleCombinationKey
            {
                IsLeftHanded = isLeftHanded,
                CombinationId = AngleCombinationKey.GenerateId(availableAngles)
            };

            // A file loaded without this element can leave the list null, so it is recreated
            // before use.
            settings.SpecificAngleOrderings ??= new List<AngleOrderingPreference>();

            // Remove existing ordering for this key
            settings.SpecificAngleOrderings.RemoveAll(p => p.Key.Equals(key));

            // Add new ordering
            settings.SpecificAngleOrderings.Add(new AngleOrderingPreference
            {
                Key = key,
                PreferredOrder = validatedOrder
            });
        }

        /// <summary>
        /// Get the camera angle order for a given combination and handedness
        /// </summary>
        public static CameraAngleEnum[] GetSpecificOrdering(this GuiSettings settings,
            bool isLeftHanded,
            CameraAngleEnum[] availableAngles)
        {
            // With no available angles the full handedness default is returned rather than an
            // empty array.
            if (availableAngles == null || availableAngles.Length == 0)
                return GetDefaultCameraAngles(isLeftHanded);

            settings.SpecificAngleOrderings ??= new List<AngleOrderingPreference>();

            var key = new AngleCombinationKey
            {
                IsLeftHanded = isLeftHanded,
                CombinationId = AngleCombinationKey.GenerateId(availableAngles)
            };

            // 1. Try exact match
            var exactMatch = settings.SpecificAngleOrderings
                .FirstOrDefault(p => p.Key.Equals(key));

            // An exact match is returned as saved, which may include angles beyond those currently
            // available.
            if (exactMatch != null)
                return exactMatch.PreferredOrder;

            // 2. Try to find best matching previous configuration
            var bestMatch = FindBestMatchingConfiguration(settings, isLeftHanded, availableAngles);

            if (bestMatch != null)
            {
                // A partial match is trimmed to the available angles, and any angles it lacks are
                // appended.
                return FilterAndOrderToMatch(bestMatch, availableAngles);
            }

            // 3. Fall back to default ordering for this handedness
            return FilterAndOrderToMatch(GetDefaultCameraAngles(isLeftHanded), availableAngles);
        }

        /// <summary>
        /// Same replace-then-add as SaveSpecificOrdering, but it works on a copy and returns it,
        /// leaving the settings unchanged.
        /// </summary>
        public static List<AngleOrderingPreference> GetSpecificOrdering(this GuiSettings settings,
            bool isLeftHanded,
            CameraAngleEnum[] availableAngles,
            CameraAngleEnum[] preferredOrder)
        {
            if (availableAngles == null || preferredOrder == null || availableAngles.Length == 0)
                return new List<AngleOrderingPreference>();

            var validatedOrder = ValidatePreferredOrder(availableAngles, preferredOrder);

            var key = new AngleCombinationKey
            {
                IsLeftHanded = isLeftHanded,
                CombinationId = AngleCombinationKey.GenerateId(availableAngles)
            };

            var orderings = new List<AngleOrderingPreference>(settings.SpecificAngleOrderings ?? new List<AngleOrderingPreference>());

            // Remove existing ordering for this key
            orderings.RemoveAll(p => p.Key.Equals(key));

            // Add new ordering
            orderings.Add(new AngleOrderingPreference
            {
                Key = key,
                PreferredOrder = validatedOrder
            });

            return orderings;
        }

        /// <summary>
        /// Ensure preferredOrder contains all availableAngles (even if not yet ordered)
        /// </summary>
        private static CameraAngleEnum[] ValidatePreferredOrder(
            CameraAngleEnum[] availableAngles,
            CameraAngleEnum[] preferredOrder)
        {
            // Ensure all available angles are in preferredOrder
            var result = new HashSet<CameraAngleEnum>(preferredOrder);
            // Preferred entries keep their order and missing available angles go at the end, e.g.
            // preferred [FaceOn] with available [DownTheLine, FaceOn] gives [FaceOn, DownTheLine].
            var list = new List<CameraAngleEnum>(preferredOrder);

            foreach (var angle in availableAngles)
            {
                if (!result.Contains(angle))
                    list.Add(angle);
            }

            return list.ToArray();
        }

        private static CameraAngleEnum[] GetDefaultCameraAngles(bool isLeftHanded)
        {
            // A new array is built on each call, so the in-place swap below never alters a shared
            // default.
            var defaults = new[]
            {
                CameraAngleEnum.FaceOn,
                CameraAngleEnum.DownTheLine,
                CameraAngleEnum.UpTheLine,
                CameraAngleEnum.StraightOn,
                CameraAngleEnum.PuttingGreen
            };

            // For left-handed swings DownTheLine and UpTheLine trade places, giving FaceOn,
            // UpTheLine, DownTheLine, StraightOn, PuttingGreen.
            if (isLeftHanded)
            {
                var downTheLine = Array.IndexOf(defaults, CameraAngleEnum.DownTheLine);
                var upTheLine = Array.IndexOf(defaults, CameraAngleEnum.UpTheLine);
                if (downTheLine >= 0 && upTheLine >= 0)
                    (defaults[downTheLine], defaults[upTheLine]) = (defaults[upTheLine], defaults[downTheLine]);
            }

            return defaults;
        }

        /// <summary>
        /// Returns the saved order for the same handedness that shares the most angles with the
        /// available set, or null when none is stored.
        /// </summary>
        private static CameraAngleEnum[]? FindBestMatchingConfiguration(
            GuiSettings settings,
            bool isLeftHanded,
            CameraAngleEnum[] availableAngles)
        {
            if (settings.SpecificAngleOrderings == null || settings.SpecificAngleOrderings.Count == 0)
                return null;

            // Filter to only the preferred handedness
            var relevantOrderings = settings.SpecificAngleOrderings
                .Where(p => p.Key.IsLeftHanded == isLeftHanded)
                .ToList();

            if (relevantOrderings.Count == 0)
                return null;

            // Find the ordering whose angle set best matches the current combination
            // Prefer orderings that got more of our available angles
            var availableSet = new HashSet<CameraAngleEnum>(availableAngles);

            // OrderByDescending is a stable sort, so on a tie the ordering saved earliest wins; an
            // ordering with zero overlap can still be chosen.
            var bestMatch = relevantOrderings
                .OrderByDescending(p =>
                {
                    // The saved order goes through the id text and back, so parsing relies on
                    // GenerateId joining enum names with '-'.
                    var savedSet = new HashSet<CameraAngleEnum>(
                        AngleCombinationKey.GenerateId(p.PreferredOrder)
                            .Split('-').Select(s => Enum.Parse<CameraAngleEnum>(s)));

                    // Count how many of the currently available angles were in the saved order
                    return savedSet.Intersect(availableSet).Count();
                })
                .Select(p => p.PreferredOrder)
                .FirstOrDefault();

            return bestMatch;
        }

        private static CameraAngleEnum[] FilterAndOrderToMatch(
            CameraAngleEnum[] preferredOrder,
            CameraAngleEnum[] availableAngles)
        {
            var availableSet = new HashSet<CameraAngleEnum>(availableAngles);
            // Keeps only available angles in the preferred sequence; duplicates in the preferred
            // order stay in.
            var result = preferredOrder.Where(availableSet.Contains).ToList();

            // Append any available angles not in the preferred order
            foreach (var angle in availableAngles)
            {
                if (!result.Contains(angle))
                    result.Add(angle);
            }

            return result.ToArray();
        }
    }
}
