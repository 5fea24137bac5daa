  /*
   * Vertical branding view with empty Bind and Unbind: it takes part in the binding contract but
   * keeps no reference to the branding view model and subscribes to nothing.
   */
  using System.Windows.Controls;

using MelraLin.WpfFramework.Managers;
using TelnoRen.ViewModel.Interfaces.Menu;

namespace MotionCatalyst.Present.UserControls.Branding
{
	/// <summary>
	/// Interaction logic for VerticalBrandingControl.xaml
	/// </summary>
	public sealed partial class VerticalBrandingControl : UserControl, IBindUserControl<IBrandingVM>
	{
	    public VerticalBrandingControl()
	    {
	        InitializeComponent();
	    }

	    public void Bind(IBrandingVM viewModel)
	    {
	    }

	    public void Unbind(IBrandingVM viewModel)
	    {
	    }
	}
}
