using System.Windows;

namespace TelnoRen.DALRETIX.Tool
{
	/// <summary>
	/// Interaction logic for App.xaml
	/// </summary>
	public partial class App : Application
	{
	}
}
