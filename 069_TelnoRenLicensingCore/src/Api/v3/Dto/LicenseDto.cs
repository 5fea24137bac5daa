/*
 * A licence as the service returns it: its details, its owner and its creator. The nested
 * LicenseDetails extends the create-request details with the server-assigned Id, LicenseKey and
 * IsActive, so the create and read shapes share their fields. EditLicenseDto reuses this type for
 * updates, and ApiClient.UpdateLicense takes the URL id from License.Id.
 */
using Newtonsoft.Json;
using TelnoRen.Licensing.Core.Api.Online;
using TelnoRen.Licensing.Core.Api.v2.Types;
using System.Collections.Generic;

namespace TelnoRen.Licensing.Core.Api.v3.Dto
{
    public class LicenseDto
    {
        public LicenseDto() { }

        /// <summary>
        /// All three values are stored as given; nulls are not rejected.
        /// </summary>
        public LicenseDto(OwnerDto owner, CreatedByDto createdBy, LicenseDetails license)
        {
            Owner = owner;
            CreatedBy = createdBy;
            License = license;
        }

        public CreatedByDto CreatedBy { get; set; }

        public LicenseDetails License { get; set; }

        public OwnerDto Owner { get; set; }

        public class OwnerDto
        {
            public OwnerDto() { }

            public OwnerDto(string email, OnlineUserProfileDto userProfile)
            {
                Email = email;
                UserProfile = userProfile;
            }

            public string Email { get; set; }

            public OnlineUserProfileDto UserProfile { get; set; }
        }

        public class CreatedByDto
        {
            public CreatedByDto() { }

            public CreatedByDto(OnlineUserProfileDto userProfile, string email, CompanyDto company)
            {
                UserProfile = userProfile;
                Company = company;
                Email = email;
            }

            public string Email { get; set; }

            public OnlineUserProfileDto UserProfile { get; set; }

            /// <summary>
            /// Company of the creator; its Id is an int, unlike the long user ids in the details.
            /// </summary>
            public CompanyDto Company { get; set; }

            public class CompanyDto
            {
                public CompanyDto() { }

                public CompanyDto(int id, string name)
                {
                    Id = id;
                    Name = name;
                }

                public int Id { get; set; }
                public string Name { get; set; }
            }
        }

        /// <summary>
        /// Shares its name with the class it extends. Inside LicenseDto an unqualified
        /// LicenseDetails means this one, and the base needs its CreateLicenseDto prefix.
        /// </summary>
        public class LicenseDetails : CreateLicenseDto.LicenseDetails
        {
            public LicenseDetails() { }

            /// <summary>
            /// Passes the shared fields to the base constructor, then sets the three server-side
            /// ones; LicenseName is set by neither.
            /// </summary>
            public LicenseDetails(long id, long createdByUserId, LicensePaymentPlan paymentPlan, LicenseFeaturesDto features, StandalonePlanDto standalonePlan, PayAsYouGoPlanDto payAsYouGoPlan, OwnerType ownerType, long ownerUserId, string licenseKey, bool isActive, IList<MotionCatalystLicense.LicenseProducts> products, bool isTrial)
                : base(createdByUserId, paymentPlan, features, standalonePlan, payAsYouGoPlan, ownerType, ownerUserId, products, isTrial)
            {
                Id = id;
                LicenseKey = licenseKey;
                IsActive = isActive;
            }

            /// <summary>
            /// UpdateLicense builds the PUT URL from this value.
            /// </summary>
            public long Id { get; set; }

            public string LicenseKey { get; set; }
            public bool IsActive { get; set; }
        }
    }
}
