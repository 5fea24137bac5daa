namespace MelraLin.DomainModel.Take;

/// <summary>
/// Where a take was recorded.
/// </summary>
public enum TakeSourceEnum
{
    Unknown = 0,
    Local,
    Session
}
