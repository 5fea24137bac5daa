namespace MelraLin.Collect.Core.Units {
    /// <summary>
    /// An integer rectangle on a sensor grid (columns x rows). Left/Top are inclusive,
    /// Right/Bottom exclusive (Right = Left + Width, Bottom = Top + Height).
    /// </summary>
    public readonly struct IntRect {
        public static readonly IntRect Empty = new IntRect(0, 0, 0, 0);

        public IntRect(int left, int top, int width, int height) {
            Left = left;
            Top = top;
            Width = width;
            Height = height;
        }

        public int Left { get; }
        public int Top { get; }
        public int Width { get; }
        public int Height { get; }
        public int Right => Left + Width;
        public int Bottom => Top + Height;

        /// <summary>True when the rectangle covers no cell.</summary>
        public bool IsEmpty => Width <= 0 || Height <= 0;

        public static IntRect FromLTRB(int left, int top, int right, int bottom) {
            return new IntRect(left, top, right - left, bottom - top);
        }
    }
}
