using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace TelnoRen.DALRETIX.Tool
{
	/// <summary>
	/// Code behind for the graphs window - has to contain any business logic used to build the visuals
	/// for the graphs themselves, but does not actually do any computation of the data points.
	/// </summary>
	public partial class ToolWindow : TakeWindowBase
	{
		public ToolWindow()
		{
			InitializeComponent();
			ViewManager = new ToolViewManager(this);
			Closing += ToolWindow_Closing;
		}

		private void ToolWindow_Closing(object sender, CancelEventArgs e)
		{
			// Closing is cancelled and the window is hidden instead, so its view manager and
			// loaded take survive and the window can be shown again.
			e.Cancel = true;
			Visibility = Visibility.Hidden;
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			TakeComboBox.Items.Clear();
		}

		private void DataSelection_Click(object sender, RoutedEventArgs e)
		{
			// Both boxes share this handler; a refresh re-reads both check states.
			ViewManager.RefreshView();
		}
	}
}
