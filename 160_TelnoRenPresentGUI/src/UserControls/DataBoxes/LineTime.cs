/*
 * Pairs a drawn WPF Line with the time it marks.
 */
using System;
using System.Windows.Shapes;

namespace TelnoRen.Present.GUI.UserControls.DataBoxes
{
	internal struct LineTime
	{
		public Line DrawLine;
		public TimeSpan Time;
	}
}
