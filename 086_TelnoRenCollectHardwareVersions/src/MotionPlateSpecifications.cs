using System;
using System.Collections.Generic;
using System.Linq;
using TelnoRen.Services.Logging;
using TelnoRen.Common.Interfaces;
using TelnoRen.Common.Units;

namespace TelnoRen.Collect.HardwareVersions
{
    /// <summary>
    /// Utility class for dealing with motion plate version specifications.
    /// </summary>
    public static class MotionPlateSpecifications
    {
        #region Constructor and Initialization

        /// <summary>
        /// Builds every specification once, so each version number maps to the same shared instance
        /// and callers may compare specifications by reference.
        /// </summary>
        static MotionPlateSpecifications()
        {
            Version1 = new MotionPlateVersion1();
            Version2 = new MotionPlateVersion2();
            Version3 = new MotionPlateVersion3();
            Version4 = new MotionPlateVersion4();
            Version5 = new MotionPlateVersion5();
            Version6 = new MotionPlateVersion6();

            TestVersion1004 = new MotionPlateTestVersion1004();
            TestVersion1005 = new MotionPlateTestVersion1005();

            // Test versions are kept apart from the production list, so code walking
            // AllKnownVersions never sees them.
            AllTestVersions = new List<MotionPlateVersion> { TestVersion1004, TestVersion1005 };

            AllKnownVersions = new List<MotionPlateVersion> { Version1, Version2, Version3, Version4, Version5, Version6 };

            // These bounds must stay in step with the case labels in GetFromVersionNumber;
            // NewestVersion looks up NewestVersionNumber there and throws if no case matches it.
            OldestVersionNumber = 1;
            NewestVersionNumber = 6;
        }

        #endregion

        #region Properties

        public static readonly int OldestVersionNumber;
        public static readonly int NewestVersionNumber;

        /// <summary>
        /// Gets the test version 1004 motion plate specification.
        /// </summary>
        /// <value>The test version 1004 motion plate specification.</value>
        public static MotionPlateTestVersion1004 TestVersion1004 { get; private set; }

        /// <summary>
        /// Gets the test version 1005 motion plate specification.
        /// </summary>
        /// <value>The test version 1005 motion plate specification.</value>
        public static MotionPlateTestVersion1005 TestVersion1005 { get; private set; }

        /// <summary>
        /// Gets the version 5 motion plate specification.
        /// </summary>
        /// <value>The version 5 motion plate specification.</value>
        public static MotionPlateVersion5 Version5 { get; private set; }

        /// <summary>
        /// Gets the version 6 motion plate specification.
        /// </summary>
        /// <value>The version 6 motion plate specification.</value>
        public static MotionPlateVersion6 Version6 { get; private set; }

        /// <summary>
        /// Gets the version 4 motion plate specification.
        /// </summary>
        /// <value>The version 4 motion plate specification.</value>
        public static MotionPlateVersion4 Version4 { get; private set; }

        /// <summary>
        /// Gets the version 3 motion plate specification.
        /// </summary>
        /// <value>The version 3 motion plate specification.</value>
        public static MotionPlateVersion3 Version3 { get; private set; }

        /// <summary>
        /// Gets the version 2 motion plate specification.
        /// </summary>
        /// <value>The version 2 motion plate specification.</value>
        public static MotionPlateVersion2 Version2 { get; private set; }

        /// <summary>
        /// Gets the version 1 motion plate specification.
        /// </summary>
        /// <value>The version 1 motion plate specification.</value>
        public static MotionPlateVersion1 Version1 { get; private set; }

        /// <summary>
        /// Gets the list of all known motion plate version specifications
        /// </summary>
        public static List<MotionPlateVersion> AllKnownVersions { get; private set; }

        /// <summary>
        /// Holds only the 1004 and 1005 specifications; GetFromVersionNumber still resolves both
        /// numbers.
        /// </summary>
        public static List<MotionPlateVersion> AllTestVersions { get; private set; }

        #endregion

        public static MotionPlateVersion NewestVersion
        {
            // Resolved through the switch on each call, so raising NewestVersionNumber without
            // adding a case makes this getter throw NotSupportedException.
            get { return GetFromVersionNumber(NewestVersionNumber); }
        }

        /// <summary>
        /// Returns the version of the motion plate to which we should fall back when we don't know any better.  This will almost
        /// certainly be the oldest motion plate version.
        /// </summary>
        /// <value>The fallback version.</value>
        public static int FallbackVersionNumber
        {
            // Must be a number that GetFromVersionNumber handles directly; if it were 0 the
            // fallback case would recurse until the stack overflows.
            get { return 1; }
        }

        #region Methods

        /// <summary>
        /// Returns the motion plate hardware specification for the version specified by the version number.  If the version number is zero, it is 
        /// assumed to be unknown, and we fall back to version 1.
        /// </summary>
        /// <param name="version">The version.</param>
        /// <returns></returns>
        public static MotionPlateVersion GetFromVersionNumber(int version)
        {
            switch (version)
            {
                // Zero means the plate did not report a version; it is logged and resolved as the
                // fallback, never returned as its own specification.
                case 0:
                    Log.Collect.Info("Falling back to motion plate version " + FallbackVersionNumber + ".");
                    return GetFromVersionNumber(FallbackVersionNumber);
                case 1:
                    return Version1;
                case 2:
                    return Version2;
                case 3:
                    return Version3;
                case 4:
                    return Version4;
                case 5:
                    return Version5;
                case 6:
                    return Version6;
                case 1004:
                    return TestVersion1004;
                case 1005:
                    return TestVersion1005;
                // Any other number, including negatives and unlisted test numbers, throws rather
                // than guessing a specification.
                default:
                    throw new NotSupportedException("Version not supported: " + version);
            }
        }

        /// <summary>
        /// Returns the version number for the specified motion plate hardware version specification.
        /// </summary>
        /// <param name="motionPlateVersion">The version specification.</param>
        /// <returns></returns>
        public static int GetVersionNumber(MotionPlateVersion motionPlateVersion)
        {
            if (motionPlateVersion == null)
            {
                throw new ArgumentNullException("motionPlateVersion");
            }

            //Order is important here, so that a derived version is not reported as the version it derives from.
            if (motionPlateVersion is MotionPlateTestVersion1005) return 1005;
            // A test version may derive from a production version, so each "is" check must come
            // before the check for any type it derives from; otherwise a test plate is reported as
            // its base version number.
            if (motionPlateVersion is MotionPlateTestVersion1004) return 1004;
            if (motionPlateVersion is MotionPlateVersion6) return 6;
            if (motionPlateVersion is MotionPlateVersion5) return 5;
            if (motionPlateVersion is MotionPlateVersion4) return 4;
            if (motionPlateVersion is MotionPlateVersion3) return 3;
            if (motionPlateVersion is MotionPlateVersion2) return 2;
            if (motionPlateVersion is MotionPlateVersion1) return 1;

            // Reached only for a MotionPlateVersion subclass not listed above.
            throw new NotSupportedException("Version not supported: " + motionPlateVersion);
        }

        #endregion
    }
}
