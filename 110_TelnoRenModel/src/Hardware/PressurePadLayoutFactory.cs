/*
 * Builds a pressure pad layout from a pad version. Dual versions get a dual layout that carries a
 * gap, and every other version gets a single layout. An optional custom gap applies only to dual
 * layouts; for a single layout it is logged and ignored.
 */
using System.Diagnostics.CodeAnalysis;
using MelraLin.Collect.Core.PressurePad;
using MelraLin.Collect.Core.PressurePad.Versions;
using MelraLin.MotionCatalyst.DomainModel.Types;
using MelraLin.Utils;
using MotionCatalyst.Logging;
using UnitsNet;

namespace TelnoRen.Model.Hardware
{
    [SuppressMessage("ReSharper", "NullCoalescingConditionIsAlwaysNotNullConstantBecauseOfNotNullAttribute")]
    public static class PressurePadLayoutFactory
    {
        public static IPressurePadLayout Create(
            IPressurePadVersion pressurePadVersion,
            Length? customGap = null)
        {
            // A null version matches no type pattern, so it takes the default branch.
            switch (pressurePadVersion)
            {
                case IDualPressurePadVersion dualVersion:
                    return CreateDualPressurePadLayout(dualVersion, customGap);
                default:
                    if (customGap.HasValue)
                    {
                        Log.Model.Warn($"Cannot create single pressure pad layout with gap {customGap} for version {pressurePadVersion}. Ignoring gap...");
                    }

                    return CreateSinglePressurePadLayout(pressurePadVersion);
            }
        }

        private static SinglePressurePadLayout CreateSinglePressurePadLayout(IPressurePadVersion pressurePadVersion)
        {
            // Maps the version's internal row and column counts, total area and sensitive-area
            // margins straight onto the layout.
            return new SinglePressurePadLayout(
                padRows: pressurePadVersion.InternalRows,
                padColumns: pressurePadVersion.InternalColumns,
                padSize: pressurePadVersion.TotalArea,
                sensitiveAreaMargins: pressurePadVersion.SensitiveAreaMargins);
        }

        private static DualPressurePadLayout CreateDualPressurePadLayout(IDualPressurePadVersion pressurePadVersion, Length? customGap)
        {
            var combinedPressurePadVersion = pressurePadVersion as IDualCombinedPressurePadVersion;
            customGap ??= Length.Zero;
            // The gap is the version's internal gap plus the custom gap. For example, 10 mm
            // internal and 5 mm custom give 15 mm, and with no custom gap it is the internal gap
            // alone. For a dual version that is not an IDualCombinedPressurePadVersion, the lifted
            // addition gives null, so the layout gets a null gap whatever customGap is.
            var absoluteGap = combinedPressurePadVersion?.InternalGap + customGap;
            return new DualPressurePadLayout(
                internalPadRows: pressurePadVersion.InternalRows,
                internalPadColumns: pressurePadVersion.InternalColumns,
                totalArea: pressurePadVersion.TotalArea,
                leftPadSensitiveAreaMargins: pressurePadVersion.LeftPadSensitiveAreaMargins,
                rightPadSensitiveAreaMargins: pressurePadVersion.RightPadSensitiveAreaMargins,
                gap: absoluteGap);
        }
    }
}
