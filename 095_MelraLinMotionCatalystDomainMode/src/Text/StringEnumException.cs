/*
 * Sealed exception type that carries only a message, with no extra data.
 */
namespace MelraLin.MotionCatalyst.DomainModel.Text;

public sealed class StringEnumException(string message) :
	Exception(message);
