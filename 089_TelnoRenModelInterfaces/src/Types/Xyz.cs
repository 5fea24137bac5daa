/*
 * An immutable generic triple of X, Y and Z values, set only through its constructor.
 */
namespace TelnoRen.Model.Interfaces.Types
{
    public struct Xyz<T>
    {
        public T X { get; }
        public T Y { get; }
        public T Z { get; }

        public Xyz(T x, T y, T z)
        {
            X = x;
            Y = y;
            Z = z;
        }
    }
}
