using System;
using System.Diagnostics.Contracts;
using TelnoRen.Model.Interfaces;
using System.Windows.Controls;
using System.Windows;
using TelnoRen.Utilities.Collections;
using TelnoRen.Present.Common;
using TelnoRen.Utilities.Math;
using TelnoRen.Model.Interfaces.Units;
using TelnoRen.Utilities.Sampling;
using TelnoRen.Utilities.Geometry;
using TelnoRen.Model.Interfaces.Swing;

namespace TelnoRen.Present.GUI.UserControls.DataBoxes.Rotational.RotationalForceVisual
{
    /// <summary>
    /// Holds the graph sample index shown for one frame.
    /// </summary>
    public class RotationalForceVisualFrameData
    {
        public int CurrentGraphDataIndex { get; set; }

        public RotationalForceVisualFrameData(int index)
        {
            this.CurrentGraphDataIndex = index;
        }
    }

    /// <summary>
    /// Ties a frame's graph index to its time so it can be handled as a time sample.
    /// </summary>
    public class RotationalForceVisualFrame : TimeSample<RotationalForceVisualFrameData>
    {
        public RotationalForceVisualFrame(TimeSpan time, RotationalForceVisualFrameData data) : base(time, data)
        {
        }
    }
}
