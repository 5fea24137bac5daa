namespace MelraLin.DomainModel.DataSharing.Definitions;

/// <summary>
/// How far the upload of a take has got.
/// </summary>
public enum CollectStageEnum
{
    None = 0,
    Uploaded
}
