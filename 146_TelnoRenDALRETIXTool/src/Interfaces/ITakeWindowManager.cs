using TelnoRen.Model.Interfaces;

namespace TelnoRen.DALRETIX.Tool.Interfaces
{
	/// <summary>
	/// Glue between a take info window and the data it shows.
	/// </summary>
	public interface ITakeWindowManager
	{
		/// <summary>
		/// Clear any cached data out of the view
		/// </summary>
		void Clear();

		/// <summary>
		/// Set the current data set.
		/// </summary>
		void LoadTake(ITake take);

		/// <summary>
		/// Tell the view it needs to be refreshed.
		/// </summary>
		void RefreshView();
	}
}
