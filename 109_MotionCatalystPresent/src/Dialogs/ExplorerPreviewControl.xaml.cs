/*
 * A user control that loads its layout from XAML and declares four states in one VideoStates
 * group, which a control template can switch between.
 */
using System.Windows;
using System.Windows.Controls;
using TelnoRen.ViewModel.Interfaces;
using MelraLin.Video.GUI.WPF;
using MelraLin.WpfFramework.Managers;

namespace MotionCatalyst.Present.Dialogs;

[TemplateVisualState(GroupName = "VideoStates", Name = "VideoVisible")]
[TemplateVisualState(GroupName = "VideoStates", Name = "VideoClosed")]
[TemplateVisualState(GroupName = "VideoStates", Name = "VideoFailed")]
[TemplateVisualState(GroupName = "VideoStates", Name = "VideoLoading")]
public sealed partial class ExplorerPreviewControl : System.Windows.Controls.UserControl, IBindUserControl<ISwingExplorerVM>
{
    public ExplorerPreviewControl()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Neither stores nor subscribes to the view model, so binding leaves the control unchanged.
    /// </summary>
    public void Bind(ISwingExplorerVM viewModel)
    {

    }

    /// <summary>
    /// Does nothing, so detaching a view model releases nothing.
    /// </summary>
    public void Unbind(ISwingExplorerVM viewModel)
    {

    }
}
