/*
 * Lists the two kinds a session can be: single or group.
 */
namespace MelraLin.MotionCatalyst.DomainModel;

public enum SessionType
{
  Single,
  Group
}
