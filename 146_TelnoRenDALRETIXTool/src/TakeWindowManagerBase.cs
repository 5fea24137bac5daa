using TelnoRen.DALRETIX.Tool.Interfaces;
using TelnoRen.Model.Interfaces;

namespace TelnoRen.DALRETIX.Tool
{
	/// <summary>
	/// Base implementation for all take info window managers.
	/// </summary>
	public abstract class TakeWindowManagerBase : ITakeWindowManager
	{
		/// <summary>
		/// Clear any cached data out of the view
		/// </summary>
		public abstract void Clear();

		/// <summary>
		/// Set the current data set.
		/// </summary>
		/// <param name="take"></param>
		public abstract void LoadTake(ITake take);

		/// <summary>
		/// Tell the view it needs to be refreshed (it's at the head of the stack).
		/// </summary>
		public abstract void RefreshView();
	}
}
