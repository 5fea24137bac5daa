namespace MelraLin.DomainModel.Core;

/// <summary>
/// The rating a user gives a take; Unrated (0) until rated.
/// </summary>
public enum RatingEnum
{
    Unrated = 0,
    OneStar,
    TwoStars,
    ThreeStars,

    // Other names callers use.
    Good,
    _2,
    Bad,
    Great,
    Best,
    Better,

    // Other spellings that callers use for the members above.
    None = Unrated,
    NoRating = Unrated,
    RatingNull = Unrated,
    Unspecified = Unrated,
    TwoStar = TwoStars,
    ThreeStar = ThreeStars
}
