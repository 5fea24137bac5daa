/*
 * Views a flat span as a grid of height rows by width columns, stored row by row.
 */
namespace MelraLin.Video.ML.Utils
{
    public readonly ref struct Span2D<T>
    {
        private readonly Span<T> _span;
        private readonly int _height;
        private readonly int _width;
        
        public Span2D(Span<T> span, int height, int width)
        {
            // Spans longer than height * width are accepted.
            if (span.Length < height * width)
            {
                throw new ArgumentException("Span length is less than height * width");
            }
            
            _span = span;
            _height = height;
            _width = width;
        }
        
        /// <summary>
        /// Element (row, col) sits at row * width + col, so with width 4, [2, 1] reads index 9.
        /// </summary>
        public ref T this[int row, int col] => ref _span[row * _width + col];
        
        public int Height => _height;
        public int Width => _width;

        public Span<T> Row(int row)
        {
            // Returns the width-long slice starting at row * width.
            return _span.Slice(row * _width, _width);
        }
    }
}
