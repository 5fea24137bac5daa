// Stand-in for Emgu.CV (OpenCV wrapper over the native cvextern library): a matrix of managed values, rows × cols.
using System;

namespace Emgu.CV
{
    /// <summary>A destination Mat.CopyTo fills element by element, converting each value to its own depth.</summary>
    internal interface IManagedMatrix
    {
        void CopyFrom(Mat source);
    }

    public class Matrix<TDepth> : IInputOutputArray, IManagedMatrix, IDisposable where TDepth : new()
    {
        public Matrix(int rows, int cols)
        {
            Data = new TDepth[rows, cols];
        }

        /// <summary>The values, rows × cols.</summary>
        public TDepth[,] Data { get; private set; }

        public int Rows => Data.GetLength(0);
        public int Cols => Data.GetLength(1);

        void IManagedMatrix.CopyFrom(Mat source)
        {
            if (source.Rows != Rows || source.Cols != Cols)
            {
                Data = new TDepth[source.Rows, source.Cols];
            }

            for (int r = 0; r < Rows; r++)
                for (int c = 0; c < Cols; c++)
                    Data[r, c] = (TDepth)Convert.ChangeType(source.Get(r, c, 0), typeof(TDepth));
        }

        public void Dispose()
        {
        }
    }
}
