/*
 * An immutable snapshot of the playback position. It holds the index of the current sample in the
 * pixel-point list, that sample's time and value, and the pixel position where the renderer draws
 * the indicator and label.
 */
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Types;

using System.Windows;
using TelnoRen.ViewModel.Interfaces;
using Point = System.Windows.Point;
using Size = System.Windows.Size;

namespace MotionCatalyst.Present.UserControls.DataBoxes.Graph.Types
{
    public class FrameData
    {
        public FrameData(int index, TimeSample<double> data, Point pixelPoint)
        {
            PixelPoint = pixelPoint;
            CurrentGraphDataIndex = index;
            Data = data;
        }

        public int CurrentGraphDataIndex { get; }

        public TimeSample<double> Data { get; }
        public Point PixelPoint { get; }
    }
}
