using System;
using TelnoRen.Model.Interfaces;
using TelnoRen.ViewModel.Interfaces;

namespace TelnoRen.ViewModel.Design
{
    /// <summary>
    /// ObvaNexUserProfileDesignVM
    /// </summary>
    public sealed class ObvaNexUserProfileDesignVM : IObvaNexUserProfileVM
    {
        /// <summary>
        /// Formatted name (First last)
        /// </summary>
        public string FormattedName => FirstName + " " + LastName;

        /// <summary>
        /// Gets the gender.
        /// </summary>
        /// <value>The gender.</value>
        public string Gender { get; private set; }

        /// <summary>
        /// Gets the handicap.
        /// </summary>
        /// <value>The handicap.</value>
        public decimal? Handicap { get; private set; }

        /// <summary>
        /// Gets the height.
        /// </summary>
        /// <value>The height.</value>
        public decimal? Height { get; private set; }

        /// <summary>
        /// Gets the birth date.
        /// </summary>
        /// <value>The birth date.</value>
        public DateTime? BirthDate { get; private set; }

        /// <summary>
        /// Gets the city, town or locality.
        /// </summary>
        /// <value>The city, town or locality.</value>
        public string CityTownLocality { get; private set; }

        /// <summary>
        /// Gets the email.
        /// </summary>
        /// <value>The email.</value>
        public string Email { get; private set; }

        /// <summary>
        /// Gets the first name.
        /// </summary>
        /// <value>
        /// The first name.
        /// </value>
        public string FirstName { get; internal set; }

        /// <summary>
        /// Gets the last name.
        /// </summary>
        /// <value>
        /// The last name.
        /// </value>
        public string LastName { get; internal set; }

        /// <summary>
        /// Gets or sets the mobile phone number.
        /// </summary>
        /// <value>The mobile phone number.</value>
        public string MobilePhone { get; private set; }

        /// <summary>
        /// Gets the profile picture URL.
        /// </summary>
        /// <value>
        /// The profile picture URL.
        /// </value>
        public string ProfilePictureUrl { get; private set; }

        /// <summary>
        /// Gets or sets the thumbnail URL.
        /// </summary>
        /// <value>
        /// The thumbnail URL.
        /// </value>
        public string ThumbnailUrl { get; internal set; }

        /// <summary>
        /// Gets the identifier.
        /// </summary>
        /// <value>
        /// The identifier.
        /// </value>
        public int UserId { get; private set; }

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ObvaNexUserProfileDesignVM"/> class.
        /// </summary>
        public ObvaNexUserProfileDesignVM()
        {
            // Defaults used when the object initializer sets no names; every other profile field
            // stays null.
            FirstName = @"First";
            LastName = @"Last";
            ThumbnailUrl = @"http://4.vgc.no/drfront/images/2013/10/02/c=392,201,666,343;w=338;h=174;111313.jpg"; ;
        }

        #endregion Constructors
    }
}
