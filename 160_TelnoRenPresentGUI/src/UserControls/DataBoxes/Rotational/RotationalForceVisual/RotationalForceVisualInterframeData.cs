/*
 * Public fields with no logic hold graph samples, a person weight, force bounds, two scale
 * samples, start and end times and three time intervals; whatever fills the object decides whether
 * these values agree.
 */
using TelnoRen.Common;
using System;
using System.Collections.Generic;
using TelnoRen.ViewModel.Interfaces;



namespace TelnoRen.Present.GUI.UserControls.DataBoxes.Rotational.RotationalForceVisual {
	public class RotationalForceVisualInterframeData 
	{

		public List<RotationalForceInputSample> GraphData;

		public double PersonWeight;

		public double MinForce;

		public double MaxForce;

		public double MaxAbsoluteForce;

		/// <summary>
		/// The empty constructor leaves every field at its default: GraphData is null, and the
		/// doubles and TimeSpans are zero.
		/// </summary>
		public RotationalForceVisualInterframeData() {

		}

		public RotationalForceInputSample ScaleMax;

		public RotationalForceInputSample ScaleMin;

		public TimeSpan StartTime;

		public TimeSpan EndTime;

		public TimeInterval TakeAway;

		public TimeInterval DownSwing;

		public TimeInterval FollowThrough;
	}
}
