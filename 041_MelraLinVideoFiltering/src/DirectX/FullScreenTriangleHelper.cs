/*
 * Builds the three vertices of one oversized triangle whose clip-space box is 4 units on each
 * side, so it covers the whole -1..1 square; a caller callback turns each corner into its vertex
 * type.
 */
using MelraLin.Utils.Types;
using SharpDX;
using SharpDX.D3DCompiler;
using SharpDX.Direct3D;
using SharpDX.Direct3D11;
using SharpDX.DXGI;
using System;
using RectangleF = SharpDX.RectangleF;

namespace MelraLin.Video.Filtering.DirectX;

public static class FullScreenTriangleHelper
{
    public delegate T CreateVertex<out T>(RectangleF uvRect, PointF uv, RectangleF posRect, PointF pos);

    public static T[] CreateVertices<T>(SizeF size, CreateVertex<T> c, bool flip = false, bool mirror = false)
    {
        RectangleF uvRect = new() { Left = 0, Right = size.Width, Top = 0, Bottom = size.Height };
        // Flip moves y from -3..1 to -1..3 and mirror moves x from -1..3 to -3..1.
        RectangleF posRect = new() { Left = mirror ? -3 : -1, Right = mirror ? 1 : 3, Top = flip ? -1 : -3, Bottom = flip ? 3 : 1 };

        PointF GetPoint(bool leftRight, bool topBottom)
        {
            return new PointF(leftRight ? posRect.Left : posRect.Right, topBottom ? posRect.Top : posRect.Bottom);
        }

        T GetVertex(bool leftRight, bool topBottom)
        {
            PointF pos = GetPoint(leftRight, topBottom);
            // Coordinates are in size units; flip and mirror swap the uvRect edge a corner takes,
            // e.g. without flip the top-left position gets (0, Height).
            return c(
                uvRect,
                new PointF(leftRight ^ mirror ? uvRect.Left : uvRect.Right, topBottom ^ flip ? uvRect.Bottom : uvRect.Top),
                posRect,
                pos
            );
        }

        // In each case, the position cross product of the listed corners is -16, so all four keep
        // the same winding.
        if (!flip && !mirror)
        {
            return [GetVertex(true, true), GetVertex(true, false), GetVertex(false, false)];
        }

        if (flip && !mirror)
        {
            return [GetVertex(true, true), GetVertex(true, false), GetVertex(false, true)];
        }

        if (!flip && mirror)
        {
            return [GetVertex(false, true), GetVertex(true, false), GetVertex(false, false)];
        }

        if (flip && mirror)
        {
            return [GetVertex(true, true), GetVertex(false, false), GetVertex(false, true)];
        }

        throw new ArgumentException();
    }
}
