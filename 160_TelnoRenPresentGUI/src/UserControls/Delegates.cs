/*
 * Delegate signatures for angle changes and bookmark clicks and drags; drag updates and the
 * dragging flag also carry the ViewPort involved.
 */
using System.Windows;
using TelnoRen.Model.State;

namespace TelnoRen.Present.GUI.UserControls
{
	public delegate void AngleChanged(FrameworkElement element, int i);

	public delegate void BookMarkClickDelegate(double value);

	public delegate void BookMarkDragUpdate(double value, ViewPort viewPort);

	public delegate void BookMarkEndDrag();

	public delegate void BookMarkIsDragging(ViewPort viewPort, bool isDragging, BookmarkType bookmarkType);

	public delegate void BookMarkStartDrag();
}
