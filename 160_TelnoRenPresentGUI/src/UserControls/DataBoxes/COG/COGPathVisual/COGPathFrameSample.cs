/*
 * Pairs a time offset with one CopFrameData value, passing both to the TimeSample base and adding
 * nothing else.
 */
using System;
using TelnoRen.Utilities.Sampling;

namespace TelnoRen.Present.GUI.UserControls.DataBoxes.COG.COGPathVisual
{
    public class COGPathFrameSample : TimeSample<CopFrameData>
    {          
        public COGPathFrameSample(TimeSpan time, CopFrameData data) : base(time, data)
        {               
        }
    }
}
