using System;
using System.Collections.Generic;
using TelnoRen.Licensing.Core.Api.v3.Dto;

namespace TelnoRen.Licensing.Core
{
    /// <summary>
    /// The licence the program runs under: what the licence key carries (see LicenseProductInfoDecoder),
    /// completed by the licence server's answer. A new instance is the empty licence: type None, no key,
    /// no product, expired.
    /// </summary>
    public class MotionCatalystLicense
    {
        public MotionCatalystLicense()
        {
        }

        /// <summary>
        /// Null while no key has been installed.
        /// </summary>
        public string LicenseKey { get; set; }

        public LicenseType Type { get; set; }

        public string Owner { get; set; }

        public string OwnerEmail { get; set; }

        /// <summary>
        /// The product version the key was made for, or the latest version the server says the licence may run.
        /// </summary>
        public string ApplicationVersion { get; set; }

        /// <summary>
        /// Versions released after this date are not covered by the update plan.
        /// </summary>
        public DateTime UpdateExpires { get; set; }

        public DateTime LicenseExpires { get; set; }

        public AddonFunctionality AddonFunctions { get; set; }

        public LicenseSoftwareBranding Branding { get; set; }

        public LicenseProducts Products { get; set; }

        /// <summary>
        /// Feature flags from the licence server; null until the server has answered.
        /// </summary>
        public List<FeatureFlagDto> Features { get; set; }

        /// <summary>
        /// The name of a single product. A combination of products has no name and throws.
        /// </summary>
        public static string ProductEnumToName(LicenseProducts product)
        {
            var name = Enum.GetName(typeof(LicenseProducts), product);
            if (name == null)
            {
                throw new ArgumentOutOfRangeException(nameof(product), product, "Not a single product.");
            }
            return name;
        }

        /// <summary>
        /// The kind of licence. The key generator names Regular and Trial "online" and "trial"; every other
        /// kind is written to a key as one code that reads back as Evaluation.
        /// </summary>
        public enum LicenseType
        {
            None = 0,
            Evaluation = 1,
            Regular = 2,
            Trial = 3,
            Personal = 4,
            Client = 5,
            Expired = 6,
            Invalid = 7,
            NotActivated = 8,
            Popup = 9,
            MicroClub = 10,
            Educational = 11,
            FullProduct = 12,
            ReviewerTier1 = 13,
            ReviewerTier2 = 14,

            online = Regular,
            trial = Trial,
        }

        /// <summary>
        /// The products a licence covers, one bit each; a key carries the number.
        /// </summary>
        [Flags]
        public enum LicenseProducts
        {
            Unknown = 0,
            MotionCatalyst = 1 << 0,
            TelnoRen = 1 << 1,
            Torbetro = 1 << 2,
            TorbetroStudio = 1 << 3,
            MotionCapture = 1 << 4,
            MotionAnalysis = 1 << 5,
            Software = 1 << 6,
            Launch = 1 << 7,
            LaunchMonitor = 1 << 8,
            Player = 1 << 9,
            Instructor = 1 << 10,
            PremiumAthleteEssentials = 1 << 11,
            MotionCatalystGolf = 1 << 12,
            Training = 1 << 13,
            TelnoRenCore = 1 << 14,
            CoachLab = 1 << 15,
            BriteTixKit = 1 << 16,
            TourOrStudioPlus = 1 << 17,
            BaseballUniversity = 1 << 18,
            PGA_Pro = 1 << 19,
            SET = 1 << 20,
            Advanced = 1 << 21,
            Professional = 1 << 22,
            Impact = 1 << 23,
            Range = 1 << 24,
            Trial = 1 << 25,
            MotionPlayer = 1 << 26,
            Dynamics = 1 << 27,
            Unlicensed = 1 << 28,
        }

        /// <summary>
        /// The look and default sport of the program under a licence; a key carries the number.
        /// </summary>
        public enum LicenseSoftwareBranding
        {
            MotionCatalystOnly = 0,
            Golf = 1,
            OemGolf = 2,
            TourGolf = 3,
            WhiteLabel = 4,
            Tennis = 5,
            Baseball = 6,
            Softball = 7,
            Ski = 8,
            SkiJump = 9,
            BriteTix = 10,
            Evrorix = 11,
            GaldaRio = 12,
            TruGolf = 13,
            Fitness = 14,
            Motion = 15,
            Mound = 16,
            CYVERA = 17,
            Swing_3D = 18,
            GeneralPhysicalData = 19,
            HighJump = 20,
            MotionAug = 21,
            PolevaultAndPoleplant = 22,
            PolevaultAndPoleplant2019 = 23,
            PolevaultBasic = 24,
            Sprints = 25,
            HighSpeedArray = 26,
            VelsaNoET = 27,
            TelnoRen = 28,
            MelraLinCaptureWork = 29,
            MelraLinCaptureWorkAthleticScreen = 30,
            VelsaNogoMotionTween = 31,
        }

        /// <summary>
        /// The hardware a key unlocks, from its flag field.
        /// </summary>
        public struct AddonFunctionality
        {
            public bool LaunchMonitorSupport { get; set; }

            public bool HighSpeedSupport { get; set; }

            /// <summary>
            /// Number of cameras (0..8).
            /// </summary>
            public int CameraSupport { get; set; }

            /// <summary>
            /// Sensor plates; the key's flag field does not carry it, so it stays false unless set.
            /// </summary>
            public bool MotionPlateSupport { get; set; }
        }
    }
}
