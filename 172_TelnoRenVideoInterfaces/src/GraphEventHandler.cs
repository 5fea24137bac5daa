/*
 * Delegate for events raised by an IGraph, which passes itself as sender with plain EventArgs.
 */
#region Using Directives

using System;

#endregion

namespace TelnoRen.Video.Interfaces
{
	public delegate void GraphEventHandler (IGraph sender, EventArgs e);

}
