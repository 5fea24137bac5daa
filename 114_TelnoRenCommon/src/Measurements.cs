/*
 * Defines value types for physical sizes, ratios, 3D offsets, margins and rectangles on top of
 * UnitsNet lengths and the Length2d type. SIDistance3D keeps its three components as raw meter
 * doubles and rebuilds Length values on read; its arithmetic works component by component. Its
 * distance, point-view and equality members use only X and Y, so Z is carried along but never
 * compared. SIRectangle normalizes any two opposite corners into BottomLeft and TopRight, with Y
 * growing upward, and derives every other edge, corner and midpoint from those two. SIMargins
 * feeds SIRectangle.Crop to shrink a rectangle inward.
 */
using System;
using MelraLin;
using MelraLin.MotionCatalyst.DomainModel.Types;
using MelraLin.Utils.Extensions;
using System.Windows;
using UnitsNet;
using UnitsNet.Units;


namespace TelnoRen.Common
{

    /// <summary>
    /// A two-dimensional size whose both sides must be strictly positive; it can only be built
    /// through the checking constructor.
    /// </summary>
    public struct OrientedSize
    {
        public OrientedSize(Length2d size)
        {
            // Zero is rejected as well as negatives, so (0 cm, 5 cm) throws for X before Y is
            // checked.
            if (size.X.Centimeters <= 0) throw new ArgumentOutOfRangeException("X").AddVar(() => size.X);
            if (size.Y.Centimeters <= 0) throw new ArgumentOutOfRangeException("Y").AddVar(() => size.Y);
            Size = size;
        }
        public Length2d Size { get; }
    }
    public struct Ratio2
    {
        /// <summary>
        /// Chaining to this() zero-initializes the struct so its auto-properties may be assigned in
        /// the constructor.
        /// </summary>
        public Ratio2(Ratio x, Ratio y) : this()
        {
            X = x;
            Y = y;
        }

        public Ratio X { get; set; }

        public Ratio Y { get; set; }
    }
    public struct SIDistance3D
    {
        /// <summary>
        /// Components are held in meters; every unit-specific accessor converts from or to these
        /// fields.
        /// </summary>
        private double _metersX;
        private double _metersY;
        private double _metersZ;
        /// <summary>
        /// A fixed en-us culture makes the decimal point '.', which cannot clash with the ',' that
        /// ToString and Parse use between components.
        /// </summary>
        private static readonly System.Globalization.CultureInfo _culture = System.Globalization.CultureInfo.CreateSpecificCulture("en-us");
        const System.Globalization.NumberStyles _numberStyle = System.Globalization.NumberStyles.Float;
        private SIDistance3D(double xMeters, double yMeters, double zMeters)
        {
            _metersX = xMeters;
            _metersY = yMeters;
            _metersZ = zMeters;
        }
        public SIDistance3D(Length x, Length y, Length z) : this(x.Meters, y.Meters, z.Meters)
        {
        }
        /// <summary>
        /// Takes the planar distance between a and b from the X and Y of their difference; the Z
        /// difference is not included.
        /// </summary>
        static public Length GetDistance(SIDistance3D a, SIDistance3D b)
        {
            var diff = (a - b).Meters;
            return Length.FromMeters(Math.Sqrt(diff.X * diff.X + diff.Y * diff.Y));
        }
        /// <summary>
        /// XmlIgnore leaves this derived value out of XML serialization, so only X, Y and Z are
        /// written.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public Length Distance
        {
            // Length from the origin in the XY plane, e.g. (3 m, 4 m, 12 m) gives 5 m.
            get
            {
                var x = X.Meters;
                var y = Y.Meters;
                return Length.FromMeters(Math.Sqrt(x * x + y * y));
            }
        }
        public Length X
        {
            get { return Length.FromMeters(_metersX); }
            set { _metersX = value.Meters; }
        }
        public Length Y
        {
            get { return Length.FromMeters(_metersY); }
            set { _metersY = value.Meters; }
        }
        public Length Z
        {
            get { return Length.FromMeters(_metersZ); }
            set { _metersZ = value.Meters; }
        }
        /// <summary>
        /// Exposes only X and Y; the setter leaves Z unchanged.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public Point Meters
        {
            get { return new Point(_metersX, _metersY); }
            set { _metersX = value.X; _metersY = value.Y; }
        }
        [System.Xml.Serialization.XmlIgnore]
        public Point Centimeters
        {
            get { return new Point(_metersX * 100D, _metersY * 100D); }
            set
            {
                // Centimeters are converted back to meters, e.g. a point (150, 20) stores 1.5 m
                // and 0.2 m.
                _metersX = value.X / 100;
                _metersY = value.Y / 100;
            }
        }
        [System.Xml.Serialization.XmlIgnore]
        public Point Millimeters
        {
            get { return new Point(_metersX * 1000D, _metersY * 1000D); }
            set
            {
                _metersX = value.X / 1000;
                _metersY = value.Y / 1000;
            }
        }
        /// <summary>
        /// The default struct, with all three components at 0 m.
        /// </summary>
        public static SIDistance3D Zero
        {
            get { return new SIDistance3D(); }
        }
        public static SIDistance3D FromMeters(double xMeters, double yMeters, double zMeters)
        {
            return new SIDistance3D(xMeters, yMeters, zMeters);
        }
        public static SIDistance3D FromCentimeters(double xCentimeters, double yCentimeters, double zCentimeters)
        {
            return new SIDistance3D(xCentimeters / 100D, yCentimeters / 100D, zCentimeters / 100D);
        }
        public static SIDistance3D FromMillimeters(double xMillimeters, double yMillimeters, double zMillimeters)
        {
            return new SIDistance3D(xMillimeters / 1000D, yMillimeters / 1000D, zMillimeters / 1000D);
        }
        public static SIDistance3D operator -(SIDistance3D right)
        {
            return FromMeters(-right.X.Meters, -right.Y.Meters, -right.Z.Meters);
        }
        public static SIDistance3D operator +(SIDistance3D left, SIDistance3D right)
        {
            double x = left.X.Meters + right.X.Meters;
            double y = left.Y.Meters + right.Y.Meters;
            double z = left.Z.Meters + right.Z.Meters;
            return FromMeters(x, y, z);
        }
        public static SIDistance3D operator -(SIDistance3D left, SIDistance3D right)
        {
            double x = left.X.Meters - right.X.Meters;
            double y = left.Y.Meters - right.Y.Meters;
            double z = left.Z.Meters - right.Z.Meters;
            return FromMeters(x, y, z);
        }
        public static SIDistance3D operator *(double left, SIDistance3D right)
        {
            double x = left * right.X.Meters;
            double y = left * right.Y.Meters;
            double z = left * right.Z.Meters;
            return FromMeters(x, y, z);
        }
        /// <summary>
        /// Multiplies component by component rather than forming a dot or cross product, e.g.
        /// (2,3,4)*(5,6,7) gives (10,18,28) meters.
        /// </summary>
        public static SIDistance3D operator *(SIDistance3D left, SIDistance3D right)
        {
            double x = left.X.Meters * right.X.Meters;
            double y = left.Y.Meters * right.Y.Meters;
            double z = left.Z.Meters * right.Z.Meters;
            return FromMeters(x, y, z);
        }
        public static SIDistance3D operator /(SIDistance3D left, double right)
        {
            double x = left.X.Meters / right;
            double y = left.Y.Meters / right;
            double z = left.Z.Meters / right;
            return FromMeters(x, y, z);
        }
        /// <summary>
        /// Divides component by component; a zero component in right gives an infinity or NaN in
        /// that component under double arithmetic.
        /// </summary>
        public static SIDistance3D operator /(SIDistance3D left, SIDistance3D right)
        {
            double x = left.X.Meters / right.X.Meters;
            double y = left.Y.Meters / right.Y.Meters;
            double z = left.Z.Meters / right.Z.Meters;
            return FromMeters(x, y, z);
        }
        public override string ToString()
        {
            // Writes meters as "x,y,z", e.g. FromCentimeters(150, 20, 0) gives "1.5,0.2,0"; Parse
            // reads this form back.
            return string.Format(_culture, "{0},{1},{2}", X.Meters, Y.Meters, Z.Meters);
        }
        public static SIDistance3D Parse(string text)
        {
            // Needs exactly three comma-separated parts, otherwise ArgumentException; each part is
            // parsed with NumberStyles.Float, so surrounding spaces, a sign and an exponent are
            // accepted.
            string[] sPoint = text.Split(',');
            if (sPoint.Length != 3) throw new ArgumentException();
            double x;
            x = double.Parse(sPoint[0], _numberStyle, _culture);
            double y;
            y = double.Parse(sPoint[1], _numberStyle, _culture);
            double z;
            z = double.Parse(sPoint[2], _numberStyle, _culture);
            return new SIDistance3D(x, y, z);
        }
        /// <summary>
        /// Same planar measure as GetDistance, with this value as one end.
        /// </summary>
        public Length DistanceTo(SIDistance3D other)
        {
            var x = X.Meters - other.X.Meters;
            var y = Y.Meters - other.Y.Meters;
            return Length.FromMeters(Math.Sqrt(x * x + y * y));
        }
        #region Equatable members
        public static bool operator !=(SIDistance3D left, SIDistance3D right)
        {
            // Compares only the X/Y point, so two values that differ only in Z are neither unequal
            // here nor unequal under Equals.
            return (left.Meters != right.Meters);
        }
        public static bool operator ==(SIDistance3D left, SIDistance3D right)
        {
            return (left.Meters == right.Meters);
        }
        /// <summary>
        /// Two vectors are equal if there absolute displacement is equal
        /// </summary>
        /// <param name="obj">Object to compare to</param>
        /// <returns>True if both are vectors and are equal</returns>
        public override bool Equals(Object obj)
        {
            if (!(obj is SIDistance3D)) return false;
            SIDistance3D o = (SIDistance3D)obj;

            return this.Meters == o.Meters;
        }
        public override int GetHashCode()
        {
            // Hashes the same X/Y point that equality uses, so values that compare equal also
            // share a hash code.
            return Meters.GetHashCode();
        }
        #endregion
    }

    public struct SIMargins
    {
        public readonly Length Top;
        public readonly Length Bottom;
        public readonly Length Left;
        public readonly Length Right;
        /// <summary>
        /// Applies one length to all four sides.
        /// </summary>
        public SIMargins(Length margin)
        {
            Left = Top = Right = Bottom = margin;
        }
        public SIMargins(Length left, Length top, Length right, Length bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }
        public static SIMargins FromMeters(double left, double top, double right, double bottom)
        {
            return new SIMargins(Length.FromMeters(left), Length.FromMeters(top), Length.FromMeters(right), Length.FromMeters(bottom));
        }
        public static SIMargins FromCentimeters(double left, double top, double right, double bottom)
        {
            // Centimeters are divided by 100 and passed on as meters.
            return FromMeters(left / 100, top / 100, right / 100, bottom / 100);
        }
        public static SIMargins FromMillimeters(double left, double top, double right, double bottom)
        {
            return FromMeters(left / 1000, top / 1000, right / 1000, bottom / 1000);
        }
    }
    /// <summary>
    /// An axis-aligned rectangle stored as two corners, with Top at the larger Y and Right at the
    /// larger X.
    /// </summary>
    public struct SIRectangle
    {
        public UnitsNet.Length Top => TopRight.Y;

        public UnitsNet.Length Bottom => BottomLeft.Y;

        public UnitsNet.Length Left => BottomLeft.X;

        public UnitsNet.Length Right => TopRight.X;

        /// <summary>
        /// Midpoint of the left edge, reached by moving up half the height from BottomLeft.
        /// </summary>
        public Length2d LeftMiddle => BottomLeft + new Length2d(UnitsNet.Length.Zero, Height / 2.0);

        /// <summary>
        /// Midpoint of the right edge, reached by moving down half the height from TopRight.
        /// </summary>
        public Length2d RightMiddle => TopRight + new Length2d(UnitsNet.Length.Zero, -Height / 2.0);

        public Length2d TopLeft => BottomLeft + new Length2d(UnitsNet.Length.Zero, Height);

        public Length2d TopCenter => BottomLeft + new Length2d(Width / 2.0, Height);

        public Length2d TopRight { get; }

        public Length2d BottomRight => TopRight - new Length2d(UnitsNet.Length.Zero, Height);

        public Length2d BottomCenter => BottomLeft + new Length2d(Width / 2.0, UnitsNet.Length.Zero);

        public Length2d BottomLeft { get; }

        public Length2d Dimensions => new Length2d(Width, Height);
        /// <summary>
        /// Never negative, because the constructor puts the larger X in TopRight.
        /// </summary>
        public UnitsNet.Length Width => TopRight.X - BottomLeft.X;

        public UnitsNet.Length Height => TopRight.Y - BottomLeft.Y;

        /// <summary>
        /// Halfway between the stored corners, e.g. corners (0,0) and (4,2) give (2,1).
        /// </summary>
        public Length2d Center => BottomLeft + (TopRight - BottomLeft) / 2.0;

        public static SIRectangle Zero
        {
            get { return FromMeters(0, 0, 0, 0); }
        }
        public static SIRectangle FromMeters(double x, double y, double width, double height)
        {
            // Only negative sizes are rejected; zero width or height gives a degenerate rectangle
            // such as Zero.
            if (width < 0)
                throw new ArgumentException("width must be positive");
            if (height < 0)
                throw new ArgumentException("height must be positive");
            var p1 = Length2d.FromMeters(x, y);
            var p2 = p1 + Length2d.FromMeters(width, height);
            return new SIRectangle(p1, p2);
        }
        public static SIRectangle FromCentimeters(double x, double y, double width, double height)
        {
            return FromMeters(x / 100, y / 100, width / 100, height / 100);
        }
        /// <summary>
        /// The width and height are not sign-checked here; negative values simply place p1 at a
        /// different corner after normalization.
        /// </summary>
        public SIRectangle(Length2d p1, UnitsNet.Length width, UnitsNet.Length height) : this(p1, p1 + new Length2d(width, height))
        {
        }
        /// <summary>
        /// Accepts any two opposite corners in any order and sorts them with Min and Max per axis,
        /// so BottomLeft never exceeds TopRight on either axis.
        /// </summary>
        public SIRectangle(Length2d p1, Length2d p2) : this()
        {
            TopRight = new Length2d(Math.Max(p1.X.Meters, p2.X.Meters),
                Math.Max(p1.Y.Meters, p2.Y.Meters));
            BottomLeft = new Length2d(Math.Min(p1.X.Meters, p2.X.Meters),
                Math.Min(p1.Y.Meters, p2.Y.Meters));
        }

        public static SIRectangle FromMillimeters(double x, double y, double width, double height)
        {
            return FromMeters(x / 1000, y / 1000, width / 1000, height / 1000);
        }
        /// <summary>
        /// Moves each edge inward by its margin, e.g. a 10 m wide rectangle with 1 m left and 2 m
        /// right margins spans 1 m to 8 m; if margins overlap, say 6 m on each side, the edges
        /// cross at 6 m and 4 m and the constructor swaps them, giving a 2 m wide rectangle instead
        /// of an empty one.
        /// </summary>
        public static SIRectangle Crop(SIRectangle r, SIMargins margins)
        {
            return new SIRectangle(
               new Length2d(r.Left + margins.Left, r.Bottom + margins.Bottom),
               new Length2d(r.Right - margins.Right, r.Top - margins.Top)
               );
        }
        /// <summary>
        /// Treats size as a rectangle from the origin to size before cropping.
        /// </summary>
        public static SIRectangle Crop(Length2d size, SIMargins margins)
        {
            return Crop(new SIRectangle(Length2d.Zero, size), margins);
        }
        /// <summary>
        /// Edges count as inside, so a point exactly on Left or Top is spanned.
        /// </summary>
        public bool Spans(Length2d v)
        {
            return v.X >= Left && v.X <= Right && v.Y >= Bottom && v.Y <= Top;
        }
    }
}
