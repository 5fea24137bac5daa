namespace MelraLin.MotionCatalyst.DomainModel;

/// <summary>
/// The data one capture source has serialized for a new take (a written file, or nothing), handed
/// from the serialize step to the save step.
/// </summary>
public interface ITakeSerializedData
{
}
