using System;
using System.Linq;
using MelraLin.ObvaNex.Dto;
using TelnoRen.ViewModel.Interfaces;

namespace TelnoRen.ViewModel.Dialogs;

/// <summary>
/// Read-only view of an online user profile (the logged-in user, a search result or a share
/// recipient). The upload dialogs read <see cref="UserProfileDto"/> back to share with that user.
/// </summary>
public sealed class ObvaNexUserProfileVM : IObvaNexUserProfileVM
{
    public ObvaNexUserProfileVM(UserProfileDto userProfileDto)
    {
        UserProfileDto = userProfileDto ?? throw new ArgumentNullException(nameof(userProfileDto));
    }

    /// <summary>
    /// The profile as the online service returned it.
    /// </summary>
    public UserProfileDto UserProfileDto { get; }

    public DateTime? BirthDate => UserProfileDto.BirthDate;

    /// <summary>
    /// The locality of the primary address (else of the first one), or null without addresses.
    /// </summary>
    public string CityTownLocality =>
        (UserProfileDto.Addresses?.FirstOrDefault(a => a.IsPrimary) ?? UserProfileDto.Addresses?.FirstOrDefault())?.CityTownLocality;

    public string Email => UserProfileDto.Email;

    public string FirstName => UserProfileDto.FirstName;

    /// <summary>
    /// "First Last", leaving out a missing part.
    /// </summary>
    public string FormattedName =>
        string.Join(" ", new[] { UserProfileDto.FirstName, UserProfileDto.LastName }.Where(n => !string.IsNullOrWhiteSpace(n)));

    public string Gender => UserProfileDto.Gender.ToString();

    public decimal? Handicap => UserProfileDto.Handicap;

    public decimal? Height => UserProfileDto.Height;

    public string LastName => UserProfileDto.LastName;

    public string MobilePhone => UserProfileDto.MobilePhone;

    public string ProfilePictureUrl => UserProfileDto.ProfilePictureUrl;

    /// <summary>
    /// The smallest profile picture thumbnail, or null when there is none.
    /// </summary>
    public string ThumbnailUrl =>
        UserProfileDto.ProfilePictureThumbnails?.OrderBy(t => t.Width * t.Height).FirstOrDefault()?.Url;

    public int UserId => UserProfileDto.UserId;
}
