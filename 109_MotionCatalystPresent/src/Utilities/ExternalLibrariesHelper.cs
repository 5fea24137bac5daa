/*
 * Sets process-wide license keys for the Xceed WPF Toolkit and SciChart; ActivateLicenses applies
 * the Xceed key first, then SciChart's, each through that library's own static setter.
 */
using SciChart.Charting.Visuals;
using System.Windows;
using Xceed.Wpf.Toolkit;

namespace MotionCatalyst.Present.Utilities
{
    public class ExternalLibrariesHelper
    {
        public static void ActivateLicenses()
        {
            ActivateXceedLicense();
            ActivateSciChartLicense();
        }

        private static void ActivateXceedLicense()
        {
            // Xceed Toolkit Community Edition
            Licenser.LicenseKey = "YOUR-XCEED-LICENSE-KEY";
        }

        private static void ActivateSciChartLicense()
        {
            SciChartSurface.SetRuntimeLicenseKey("YOUR-SCICHART-RUNTIME-LICENSE-KEY");
        }
    }
}
