namespace MelraLin.DomainModel.Core;

/// <summary>
/// Which side a one-sided movement was done on.
/// </summary>
public enum MovementVariationEnum
{
    None = 0,
    LeftFoot,
    RightFoot
}
