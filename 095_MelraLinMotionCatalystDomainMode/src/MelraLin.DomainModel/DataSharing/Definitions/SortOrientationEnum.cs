namespace MelraLin.DomainModel.DataSharing.Definitions;

/// <summary>
/// The sort direction of a data sharing definition.
/// </summary>
public enum SortOrientationEnum
{
    Ascending,
    Descending
}
