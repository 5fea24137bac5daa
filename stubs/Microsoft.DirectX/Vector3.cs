// Stand-in for Managed DirectX 1.1 (Microsoft.DirectX.dll): a three-component float vector with
// real math. Instance methods change this vector in place; static methods return a new one.
using System;

namespace Microsoft.DirectX
{
    [Serializable]
    public struct Vector3
    {
        public float X;
        public float Y;
        public float Z;

        public Vector3(float valueX, float valueY, float valueZ)
        {
            X = valueX;
            Y = valueY;
            Z = valueZ;
        }

        /// <summary>The zero vector.</summary>
        public static Vector3 Empty
        {
            get { return new Vector3(0, 0, 0); }
        }

        public float Length()
        {
            return (float)Math.Sqrt(X * X + Y * Y + Z * Z);
        }

        public static float Length(Vector3 source)
        {
            return source.Length();
        }

        public void Add(Vector3 source)
        {
            X += source.X;
            Y += source.Y;
            Z += source.Z;
        }

        public static Vector3 Add(Vector3 left, Vector3 right)
        {
            return new Vector3(left.X + right.X, left.Y + right.Y, left.Z + right.Z);
        }

        public void Subtract(Vector3 source)
        {
            X -= source.X;
            Y -= source.Y;
            Z -= source.Z;
        }

        public static Vector3 Subtract(Vector3 left, Vector3 right)
        {
            return new Vector3(left.X - right.X, left.Y - right.Y, left.Z - right.Z);
        }

        public void Multiply(float s)
        {
            X *= s;
            Y *= s;
            Z *= s;
        }

        public static Vector3 Multiply(Vector3 source, float f)
        {
            return new Vector3(source.X * f, source.Y * f, source.Z * f);
        }

        public void Scale(float scalingFactor)
        {
            Multiply(scalingFactor);
        }

        public static Vector3 Scale(Vector3 source, float scalingFactor)
        {
            return Multiply(source, scalingFactor);
        }

        /// <summary>Unit vector in the same direction; the zero vector stays zero.</summary>
        public static Vector3 Normalize(Vector3 source)
        {
            float length = source.Length();
            if (length == 0)
                return source;
            return Multiply(source, 1f / length);
        }

        public void Normalize()
        {
            this = Normalize(this);
        }

        public static float Dot(Vector3 left, Vector3 right)
        {
            return left.X * right.X + left.Y * right.Y + left.Z * right.Z;
        }

        public static Vector3 Cross(Vector3 left, Vector3 right)
        {
            return new Vector3(
                left.Y * right.Z - left.Z * right.Y,
                left.Z * right.X - left.X * right.Z,
                left.X * right.Y - left.Y * right.X);
        }

        public override bool Equals(object compare)
        {
            if (!(compare is Vector3))
                return false;
            Vector3 v = (Vector3)compare;
            return X == v.X && Y == v.Y && Z == v.Z;
        }

        public override int GetHashCode()
        {
            return X.GetHashCode() ^ (Y.GetHashCode() << 2) ^ (Z.GetHashCode() >> 2);
        }

        public static bool operator ==(Vector3 left, Vector3 right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(Vector3 left, Vector3 right)
        {
            return !left.Equals(right);
        }

        public override string ToString()
        {
            return "X: " + X + " Y: " + Y + " Z: " + Z;
        }
    }
}
