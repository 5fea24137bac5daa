// Stand-in for Managed DirectX 1.1 (Microsoft.DirectX.Direct3D.dll): the predefined vertex layouts.
using System;

namespace Microsoft.DirectX.Direct3D
{
    public sealed class CustomVertex
    {
        private CustomVertex()
        {
        }

        /// <summary>A position with a diffuse ARGB colour.</summary>
        [Serializable]
        public struct PositionColored
        {
            public const VertexFormats Format = VertexFormats.Position | VertexFormats.Diffuse;

            public float X;
            public float Y;
            public float Z;
            public int Color;

            public PositionColored(float xvalue, float yvalue, float zvalue, int c)
            {
                X = xvalue;
                Y = yvalue;
                Z = zvalue;
                Color = c;
            }

            public Vector3 Position
            {
                get { return new Vector3(X, Y, Z); }
                set { X = value.X; Y = value.Y; Z = value.Z; }
            }
        }
    }
}
