using System.Windows;
using TelnoRen.DALRETIX.Tool.Interfaces;
using TelnoRen.Model.Interfaces;

namespace TelnoRen.DALRETIX.Tool
{
	/// <summary>
	/// Base class for all take info windows - provides a consistent way to:
	/// 1) set the take data to view
	/// 2) link the view to a view manager
	/// </summary>
	public abstract class TakeWindowBase : Window, ITakeInfoWindow
	{
		private ITake m_Take;
		protected TakeWindowBase()
		{
			// Refresh on every show so a take loaded while the window was hidden gets drawn once
			// it appears.
			IsVisibleChanged += TakeWindowBase_IsVisibleChanged;
		}

		public ITakeWindowManager ViewManager { get; set; }

		/// <summary>
		/// Show or hide the window.
		/// </summary>
		public void ToggleVisible()
		{
			Visibility = Visibility == Visibility.Hidden ? Visibility.Visible : Visibility.Hidden;
		}

		public ITake Take
		{
			get
			{
				return m_Take;
			}
			set
			{
				// ViewManager must be assigned before this setter runs, or both branches throw.
				m_Take = value;
				if (null == m_Take)
				{
					ViewManager.Clear();
				}
				else
				{
					ViewManager.LoadTake(m_Take);
					// A hidden window only loads the take; the refresh waits for IsVisibleChanged.
					if (IsVisible)
					{
						ViewManager.RefreshView();
					}
				}
			}
		}

		private void TakeWindowBase_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			if (IsVisible)
			{
				ViewManager.RefreshView();
			}
		}

		void ITakeInfoWindow.Show()
		{
			Show();
		}

		bool ITakeInfoWindow.IsVisible
		{
			get
			{
				return IsVisible;
			}
		}

		Visibility ITakeInfoWindow.Visibility
		{
			get { return Visibility; }
			set { Visibility = value; }
		}
	}
}
