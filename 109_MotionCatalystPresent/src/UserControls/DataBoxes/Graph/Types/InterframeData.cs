/*
 * Holds data shared across frames: the visible time interval, the samples already converted to
 * pixel points, and the host data whose GraphScale gives the Y scale. The fields are readonly, but
 * the list itself can still change.
 */
using System.Collections.Generic;
using System.Windows;
using MelraLin.Utils.Types;

using TelnoRen.ViewModel.Interfaces;
using Point = System.Windows.Point;
using Size = System.Windows.Size;

namespace MotionCatalyst.Present.UserControls.DataBoxes.Graph.Types
{
    public class InterframeData
    {
        public readonly GraphVisualHostData GraphVisualHostData;
        public readonly List<TimeSample<Point>> PixelPoints;
        public readonly TimeInterval Time;

        public InterframeData(TimeInterval time, List<TimeSample<Point>> pixelPoints, GraphVisualHostData graphVisualHostData)
        {
            PixelPoints = pixelPoints;
            Time = time;
            GraphVisualHostData = graphVisualHostData;
        }
    }
}
