using System.Windows;
using TelnoRen.Model.Interfaces;

namespace TelnoRen.DALRETIX.Tool.Interfaces
{
	/// <summary>
	/// A window showing information about one take.
	/// </summary>
	public interface ITakeInfoWindow
	{
		/// <summary>
		/// The take to view; null clears the view.
		/// </summary>
		ITake Take { get; set; }

		void Show();

		bool IsVisible { get; }

		Visibility Visibility { get; set; }
	}
}
