namespace MelraLin.DomainModel.DataSharing.Definitions;

/// <summary>
/// The unit of a data sharing quota.
/// </summary>
public enum QuotaTypeEnum
{
    Files,
    Megabytes,
    Gigabytes
}
