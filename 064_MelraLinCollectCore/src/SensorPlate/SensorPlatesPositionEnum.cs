namespace MelraLin.Collect.Core.SensorPlate;

public enum SensorPlatesPositionEnum
{
    /// <summary>
    /// Explicit values are set; Custom means the user sets the gap.
    /// </summary>
    Narrow = 0,
    Wide = 1,
    Custom = 2
}
