/*
 * Provides a display list entry named "Display " followed by the given index; Monitor and
 * ClickCommand stay unset.
 */
using MelraLin.Win32.Windowing;
using TelnoRen.ViewModel.Interfaces.Settings.Screen;
using Monitor = MelraLin.Win32.InteropHelpers.Monitor;

namespace TelnoRen.ViewModel.Design.Settings.Screen;

public sealed class FeedbackScreenListItemDesignVM
    : IFeedbackScreenListItemVM
{
    /// <summary>
    /// Chains to index 1, giving the name "Display 1".
    /// </summary>
    public FeedbackScreenListItemDesignVM() : this(1) { }

    public FeedbackScreenListItemDesignVM(int monitorIndex)
    {
        Name = $"Display {monitorIndex}";
    }

    public string Name { get; }
    public Monitor Monitor { get; set; }
    public System.Windows.Input.ICommand ClickCommand { get; set; }
}
