/*
 * Immutable generic triple holding X, Y and Z values of one type.
 */
namespace MelraLin.MotionCatalyst.DomainModel.Types;

public readonly struct Xyz<T>(T x, T y, T z)
{
	public T X { get; } = x;
	public T Y { get; } = y;
	public T Z { get; } = z;
}
