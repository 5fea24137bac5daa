  /*
   * Horizontal branding view that meets the binding contract with empty Bind and Unbind, so it
   * holds no view model and reacts to none.
   */
  using System.Windows.Controls;

using MelraLin.WpfFramework.Managers;
using TelnoRen.ViewModel.Interfaces.Menu;

namespace MotionCatalyst.Present.UserControls.Branding
{
	public sealed partial class HorizontalBrandingControl : UserControl, IBindUserControl<IBrandingVM>
	{
	    public HorizontalBrandingControl()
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
