/*
 * The licence part of an XML response. Expiry dates are stored as strings in the sortable "s"
 * pattern (yyyy-MM-ddTHH:mm:ss) and read back as DateTimeOffset values through the wrapper
 * properties. Products are written as a list of individual flag values, and feature flags as a
 * list of features. Most scalars are XML attributes; IsTrial and the two lists are child elements.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Serialization;
using MelraLin.Utils.Extensions;
using static TelnoRen.Licensing.Core.MotionCatalystLicense;
using TelnoRen.Licensing.Core.Api.v2.Types;
using TelnoRen.Licensing.Core.Api.v3.Dto;

namespace TelnoRen.Licensing.Core.Api.v2.Dto
{
    public class ResponseLicense
    {
        public ResponseLicense()
        {

        }

        /// <summary>
        /// Name, Email, ReferenceId and FeatureFlags are not set here and stay null.
        /// </summary>
        public ResponseLicense(int verificationCode, OwnerType ownerType, bool notifyUpdatesExpiresSoon, bool notifyLicenseExpiresSoon, DateTime? updatesExpire, DateTime? licenseExpire, LicenseProducts products, bool isTrial)
        {
            VerificationCode = verificationCode;
            OwnerType = ownerType;
            NotifyUpdatesExpiresSoon = notifyUpdatesExpiresSoon;
            NotifyLicenseExpiresSoon = notifyLicenseExpiresSoon;
            // A null date becomes an empty string, which the wrapper then parses back to null.
            UpdatesExpire = updatesExpire?.ToString("s") ?? string.Empty;
            LicenseExpire = licenseExpire?.ToString("s") ?? string.Empty;

            // Except drops the zero value and also removes duplicates, because it is a set
            // operation. Each remaining flag becomes its own Product element.
            Products = new ProductsList { Products = products.GetFlags().Except(new[] { default(LicenseProducts) }).ToList() };

            IsTrial = isTrial;
        }

        /// <summary>
        /// An element rather than an attribute, unlike the other scalar fields.
        /// </summary>
        [XmlElement]
        public bool IsTrial { get; set; }

        [XmlAttribute]
        public int VerificationCode { get; set; }

        [XmlAttribute]
        public OwnerType OwnerType { get; set; }

        [XmlAttribute]
        public bool NotifyUpdatesExpiresSoon { get; set; }

        [XmlAttribute]
        public bool NotifyLicenseExpiresSoon { get; set; }

        [XmlAttribute]
        public string UpdatesExpire { get; set; }

        [XmlAttribute]
        public string LicenseExpire { get; set; }

        [XmlElement]
        public ProductsList Products { get; set; }

        [XmlAttribute]
        public string Name { get; set; }

        [XmlAttribute]
        public string Email { get; set; }

        [XmlAttribute]
        public string ReferenceId { get; set; }

        [XmlElement]
        public FeatureFlagsList FeatureFlags { get; set; }

        [XmlIgnore]
        public DateTimeOffset? LicenseExpireWrapper
        {
            get
            {
                DateTimeOffset offset;
                // AssumeUniversal treats a string with no offset, such as one written with "s", as
                // UTC. Empty or malformed text gives null.
                if (DateTimeOffset.TryParse(LicenseExpire, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out offset))
                {
                    return (DateTimeOffset?)offset;
                }
                return null;
            }
        }

        [XmlIgnore]
        public DateTimeOffset? UpdatesExpireWrapper
        {
            get
            {
                DateTimeOffset offset;
                // Same parsing rule as LicenseExpireWrapper.
                if (DateTimeOffset.TryParse(UpdatesExpire, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out offset))
                {
                    return (DateTimeOffset?)offset;
                }
                return null;
            }
        }

        /// <summary>
        /// Wraps the list so that XmlElement("Product") writes one Product element per flag under a
        /// single Products element.
        /// </summary>
        public class ProductsList
        {
            [XmlElement("Product")]
            public List<LicenseProducts> Products { get; set; }
        }

        /// <summary>
        /// The feature flags the server grants, written as repeated Feature elements under a single
        /// FeatureFlags element.
        /// </summary>
        public class FeatureFlagsList
        {
            [XmlElement("Feature")]
            public List<FeatureFlagDto> Features { get; set; }
        }
    }
}
