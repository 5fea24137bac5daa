/*
 * Full user profile: identity and contact details, body measures with their units, golf handicap
 * and handedness, a linked-account flag, roles and upload quota figures. The long constructor
 * fills every property except ProfilePictureThumbnails and Roles, which stay null until set; its
 * last three parameters default to false, 0 and 0.
 */
using MelraLin.ObvaNex.Dto.Enums;
using System;

namespace MelraLin.ObvaNex.Dto
{
    public class UserProfileDto
    {
        public UserProfileDto() {}

        /// <summary>
        /// The userName argument is stored in Email; there is no separate user name property.
        /// </summary>
        public UserProfileDto(int userId, string userName, string firstName, string lastName, string mobilePhone, AddressDto[] addresses, EmailDto[] emails, DateTime? birthDate, Gender gender, decimal? handicap, decimal? weight, decimal? height, Handedness handedness, WeightUnit weightUnit, LengthUnit lengthUnit, string profilePictureUrl, bool isLinkedWithFacebook = false, int maxAllowedUploads = 0, int onlineRecordingCount = 0)
        {
            UserId = userId;
            Email = userName;
            FirstName = firstName;
            LastName = lastName;
            MobilePhone = mobilePhone;
            Addresses = addresses;
            Emails = emails;
            BirthDate = birthDate;
            Gender = gender;
            Handicap = handicap;
            Weight = weight;
            Height = height;
            Handedness = handedness;
            WeightUnit = weightUnit;
            LengthUnit = lengthUnit;
            ProfilePictureUrl = profilePictureUrl;
            IsLinkedWithFacebook = isLinkedWithFacebook;
            MaxAllowedUploads = maxAllowedUploads;
            OnlineRecordingCount = onlineRecordingCount;
        }

        public int UserId { get; set; }
        public string Email { get; set; }

        public string FirstName { get; set; }

        public string LastName { get; set; }

        public string MobilePhone { get; set; }

		public string ProfilePictureUrl { get; set; }

        public DateTime? BirthDate { get; set; }
        public Gender Gender { get; set; }

        public decimal? Handicap { get; set; }

        /// <summary>
        /// Height and Weight are bare numbers whose units come from LengthUnit and WeightUnit.
        /// </summary>
        public decimal? Height { get; set; }
		public decimal? Weight { get; set; }
        public Handedness Handedness { get; set; }
        public WeightUnit WeightUnit { get; set; }
        public LengthUnit LengthUnit { get; set; }
        public AddressDto[] Addresses { get; set; }
        public EmailDto[] Emails { get; set; }
        public ThumbnailDto[] ProfilePictureThumbnails { get; set; }

        /// <summary>
        /// False by default in both constructors.
        /// </summary>
        public bool IsLinkedWithFacebook { get; set; }

        public string[] Roles { get; set; }

        /// <summary>
        /// Defaults to 0 through the optional constructor parameter, the same as a profile built
        /// with the empty constructor.
        /// </summary>
        public int MaxAllowedUploads { get; set; }

        public int OnlineRecordingCount { get; set; }
    }
}
