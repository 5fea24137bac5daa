namespace MelraLin.DomainModel.DataSharing.Definitions;

/// <summary>
/// What was done with a take, counted in its statistics.
/// </summary>
public enum IndicatorTypeEnum
{
    Opened,
    PlayedBack,
    Shared,
    Uploaded,
    Exported
}
