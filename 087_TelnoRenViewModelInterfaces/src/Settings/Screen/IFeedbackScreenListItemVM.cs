using System.Windows.Input;
using MelraLin.Win32.Windowing;

namespace TelnoRen.ViewModel.Interfaces.Settings.Screen;

/// <summary>
/// One monitor entry; ClickCommand selects it.
/// </summary>
public interface IFeedbackScreenListItemVM
{
    public string Name { get; }
    public Monitor Monitor { get; }
    public ICommand ClickCommand { get; }
}
