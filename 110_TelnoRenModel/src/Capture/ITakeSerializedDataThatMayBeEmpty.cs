/*
 * Serialized take data plus a HasData flag for possibly empty takes.
 */
using MelraLin.MotionCatalyst.DomainModel;

namespace TelnoRen.Model.Capture
{
    public interface ITakeSerializedDataThatMayBeEmpty : ITakeSerializedData
    {
        bool HasData { get; }
    }
}
