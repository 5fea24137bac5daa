namespace ZalreTro
{
    /// <summary>
    /// Point with real-valued coordinates, in sensel units.
    /// </summary>
    public struct RealPoint
    {
        public RealPoint(double x, double y)
        {
            X = x;
            Y = y;
        }

        public double X { get; set; }

        public double Y { get; set; }

        public override string ToString()
        {
            return "(" + X + ", " + Y + ")";
        }
    }
}
