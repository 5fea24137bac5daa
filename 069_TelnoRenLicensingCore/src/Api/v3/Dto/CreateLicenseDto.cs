/*
 * Request body for creating a licence: the licence details, whether to email the owner, and a BCC
 * address. ApiClient serializes it whole with Json.NET. The nested LicenseDetails is also the base
 * class of LicenseDto.LicenseDetails, so every field set here also appears on licences read back
 * from the service.
 */
using TelnoRen.Licensing.Core.Api.v2.Types;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace TelnoRen.Licensing.Core.Api.v3.Dto
{
    public class CreateLicenseDto
    {
        /// <summary>
        /// The parameterless constructor lets Json.NET and object initializers build the type.
        /// </summary>
        public CreateLicenseDto() { }

        public CreateLicenseDto(LicenseDetails license, bool sendEmailToOwner, string sendBccEmailTo)
        {
            License = license;
            SendBccEmailTo = sendBccEmailTo;
            SendEmailToOwner = sendEmailToOwner;
        }

        public LicenseDetails License { get; set; }

        public bool SendEmailToOwner { get; set; }

        public string SendBccEmailTo { get; set; }

        public class LicenseDetails
        {
            public LicenseDetails() { }

            /// <summary>
            /// Sets every property except LicenseName, which stays null unless it is assigned
            /// separately.
            /// </summary>
            public LicenseDetails(long createdByUserId, LicensePaymentPlan paymentPlan, LicenseFeaturesDto features, StandalonePlanDto standalonePlan, PayAsYouGoPlanDto payAsYouGoPlan, OwnerType ownerType, long ownerUserId, IList<MotionCatalystLicense.LicenseProducts> products, bool isTrial)
            {
                OwnerUserId = ownerUserId;
                OwnerType = ownerType;
                CreatedByUserId = createdByUserId;
                PaymentPlan = paymentPlan;
                Features = features;
                StandalonePlan = standalonePlan;
                PayAsYouGoPlan = payAsYouGoPlan;
                Products = products;
                IsTrial = isTrial;
            }

            public long CreatedByUserId { get; set; }

            public LicenseFeaturesDto Features { get; set; }

            public LicensePaymentPlan PaymentPlan { get; set; }

            public long OwnerUserId { get; set; }

            /// <summary>
            /// No constructor parameter fills this property; set it directly when it is needed.
            /// </summary>
            public string LicenseName { get; set; }

            public bool IsTrial { get; set; }

            public StandalonePlanDto StandalonePlan { get; set; }
            public PayAsYouGoPlanDto PayAsYouGoPlan { get; set; }

            public OwnerType OwnerType { get; set; }
            /// <summary>
            /// Product values come from MotionCatalystLicense.LicenseProducts and are serialized as
            /// they stand.
            /// </summary>
            public IList<MotionCatalystLicense.LicenseProducts> Products { get; set; }
        }
    }
}
