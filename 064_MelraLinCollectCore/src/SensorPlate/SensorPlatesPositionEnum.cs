namespace MelraLin.Collect.Core.SensorPlate;

public enum SensorPlatesPositionEnum
{
    /// <summary>
    /// Explicit values are set; Custom means the user sets the gap.
    /// </summary>
    Narrow = 0,
    Wide = 1,
    Custom = 2,
    // Names the present layout views use (aliases): the left bracket position is the narrow one.
    Left = Narrow,
    Right = Wide
}
