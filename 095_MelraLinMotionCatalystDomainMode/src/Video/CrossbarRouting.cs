/*
 * Serializable mutable pair linking a crossbar input pin to an output pin.
 */
namespace MelraLin.MotionCatalyst.DomainModel.Video;

[Serializable]
public struct CrossbarRouting
{
    public int InputPin { get; set; }

    public int OutputPin { get; set; }
}
