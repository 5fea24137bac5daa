/*
 * Version-3 licence descriptions. It defines the licence's capability set and its payment plan
 * kind, plus one DTO per plan with that plan's date. Every enum starts at Undefined = 0, so a
 * missing value reads as Undefined.
 */
using System;
using System.ComponentModel.DataAnnotations;
using static TelnoRen.Licensing.Core.MotionCatalystLicense;
using TelnoRen.Licensing.Core.Api.v2.Types;

namespace TelnoRen.Licensing.Core.Api.v3.Dto
{
    /// <summary>
    /// The capability set of a licence: a camera limit, three hardware support switches, a product
    /// and a branding.
    /// </summary>
    public class LicenseFeaturesDto
    {
        public LicenseFeaturesDto()
        {

        }

        public LicenseFeaturesDto(int maxSimultaneousCameras, bool highSpeedCameraSupport, bool launchMonitorSupport, bool sensorPlateSupport, LicenseType product,
                                  LicenseSoftwareBranding branding)
        {
            MaxSimultaneousCameras = maxSimultaneousCameras;
            HighSpeedCameraSupport = highSpeedCameraSupport;
            LaunchMonitorSupport = launchMonitorSupport;
            SensorPlateSupport = sensorPlateSupport;
            Product = product;
            Branding = branding;
        }

        public int MaxSimultaneousCameras { get; set; }
        public bool HighSpeedCameraSupport { get; set; }
        public bool LaunchMonitorSupport { get; set; }
        public bool SensorPlateSupport { get; set; }

        public LicenseType Product { get; set; }
        public LicenseSoftwareBranding Branding { get; set; }
    }

    public enum LicensePaymentPlan
    {
        Undefined = 0,
        StandaloneLicenseWithUpdateSubscription = 1,
        PayAsYouGoSubscription = 2,
    }

    /// <summary>
    /// A pay-as-you-go plan is a billing period plus the date it is valid to.
    /// </summary>
    public class PayAsYouGoPlanDto
    {
        public PayAsYouGoPlanDto()
        {

        }

        public PayAsYouGoPlanDto(PayAsYouGoPeriod plan, DateTime validTo)
        {
            Plan = plan;
            ValidTo = validTo;
        }

        /// <summary>
        /// Monthly or Annual; Undefined when the value was never set.
        /// </summary>
        public PayAsYouGoPeriod Plan { get; set; }
        public DateTime ValidTo { get; set; }
    }

    public enum PayAsYouGoPeriod
    {
        Undefined = 0,
        Monthly = 1,
        Annual = 2,
    }

    /// <summary>
    /// A standalone licence plan, which carries only the date its updates are valid to.
    /// </summary>
    public class StandalonePlanDto
    {
        public StandalonePlanDto()
        {

        }

        public StandalonePlanDto(DateTime updatesValidTo)
        {
            UpdatesValidTo = updatesValidTo;
        }

        public DateTime UpdatesValidTo { get; set; }
    }
}
