/*
 * Contract for a data box: a user control with content, info and graph grids, bound to a view mode
 * and a viewport.
 */
using System;
using System.Windows.Controls;
using TelnoRen.Model.State;

namespace TelnoRen.Present.GUI.UserControls.DataBoxes
{
	public interface IDataBox
	{
		bool SupportsLive { get; }
		ViewPort ViewPort { get; }
		UserControl Control { get; }
		DataBoxType DataBoxType { get; set; }
		Grid ContentPage { get; }
		Grid InfoPage { get; }
		Grid GraphPage { get; }

		void Bind(ViewMode ownerParent, ViewPort owner);
		void Unbind();
		void Reset();
		/// <summary>
		/// Despite its parameter name, the argument is a TimeSpan, not a millisecond count.
		/// </summary>
		void PlaybackPositionChanged(TimeSpan timeMilliseconds);
		void PreparePlayback();
	}
}
