using System;

namespace MelraLin.Utils.Types {
    /// <summary>
    /// An integer point, as a pixel position; free of System.Drawing so that any layer can use it.
    /// </summary>
    public readonly struct Point : IEquatable<Point> {
        public Point(int x, int y) {
            X = x;
            Y = y;
        }

        public int X { get; }

        public int Y { get; }

        public static Point Empty => default;

        public bool Equals(Point other) => X == other.X && Y == other.Y;

        public override bool Equals(object obj) => obj is Point other && Equals(other);

        public override int GetHashCode() => HashCode.Combine(X, Y);

        public static bool operator ==(Point left, Point right) => left.Equals(right);

        public static bool operator !=(Point left, Point right) => !left.Equals(right);

        public override string ToString() => $"{{X={X}, Y={Y}}}";
    }
}
