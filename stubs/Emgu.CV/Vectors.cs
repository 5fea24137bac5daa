// Stand-in for Emgu.CV (OpenCV wrapper over the native cvextern library): the std::vector wrappers, as managed lists.
using System;
using System.Collections.Generic;
using System.Drawing;

namespace Emgu.CV.Util
{
    public class VectorOfInt : IInputOutputArray, IDisposable
    {
        private readonly List<int> _items = new List<int>();

        public VectorOfInt()
        {
        }

        public VectorOfInt(int[] values) => _items.AddRange(values);

        public int Size => _items.Count;
        public int this[int index] => _items[index];
        public void Push(int[] values) => _items.AddRange(values);
        public void Push(VectorOfInt other) => _items.AddRange(other._items);
        public void Clear() => _items.Clear();
        public int[] ToArray() => _items.ToArray();
        public void Dispose() => _items.Clear();
    }

    public class VectorOfMat : IInputOutputArray, IDisposable
    {
        private readonly List<Mat> _items = new List<Mat>();

        public VectorOfMat()
        {
        }

        public VectorOfMat(params Mat[] values) => _items.AddRange(values);

        public int Size => _items.Count;
        /// <summary>
        /// The vector stores the caller's own Mat objects and returns them as they are. Emgu's
        /// native vector keeps its own copies of the Mat headers and wraps a new Mat on each read.
        /// </summary>
        public Mat this[int index] => _items[index];
        public void Push(Mat value) => _items.Add(value);
        public void Push(VectorOfMat other) => _items.AddRange(other._items);
        public void Push(Mat[] values) => _items.AddRange(values);
        public void Clear() => _items.Clear();
        public void Dispose() => _items.Clear();
    }

    public class VectorOfPointF : IInputOutputArray, IDisposable
    {
        private readonly List<PointF> _items = new List<PointF>();

        public VectorOfPointF()
        {
        }

        public VectorOfPointF(PointF[] values) => _items.AddRange(values);

        public int Size => _items.Count;
        public PointF this[int index] => _items[index];
        public void Push(PointF[] values) => _items.AddRange(values);
        public PointF[] ToArray() => _items.ToArray();
        public void Dispose() => _items.Clear();
    }

    public class VectorOfVectorOfPointF : IInputOutputArray, IDisposable
    {
        private readonly List<VectorOfPointF> _items = new List<VectorOfPointF>();

        public int Size => _items.Count;
        public VectorOfPointF this[int index] => _items[index];
        public void Push(VectorOfPointF value) => _items.Add(value);
        public void Clear() => _items.Clear();
        public void Dispose() => _items.Clear();
    }
}
