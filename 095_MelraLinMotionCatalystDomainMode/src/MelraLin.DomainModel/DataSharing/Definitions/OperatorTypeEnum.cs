namespace MelraLin.DomainModel.DataSharing.Definitions;

/// <summary>
/// How a data sharing criterion compares a take property with its value.
/// </summary>
public enum OperatorTypeEnum
{
    IsGreaterThanOrEqualTo,
    IsLessThanOrEqualTo,
    ItDoesntMatch,
    IsGreaterThan,
    ItMatches,
    Contains,
    IsLessThan,
    Like,
    Equal,
    LessThan,
    LessThanOrEqual,
    GreaterThanOrEqual,
    NotEqual,
    GreaterThan,
    NotLike
}
