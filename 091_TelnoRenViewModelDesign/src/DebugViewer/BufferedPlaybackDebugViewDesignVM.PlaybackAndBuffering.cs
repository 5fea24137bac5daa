
/*
 * Supplies design-time values for the buffered playback debug view: every command and child view
 * model is a property with a private setter. None of them is assigned here, so bindings see null
 * commands and children and an absent source list.
 */
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.DebugViewer;


using System.Collections.ObjectModel;
using System.Windows.Input;

namespace TelnoRen.ViewModel.Design.DebugViewer;

public sealed partial class BufferedPlaybackDebugViewDesignVM : IBufferedPlaybackDebugVM
{
    public ReadOnlyObservableCollection<IPlaybackSourceVM> PlaybackSources { get; private set; }

    public ICommand StartPlayCommand { get; private set; }

    public ICommand StartCapturePlayerFramesCommand { get; private set; }

    public ICommand PausePlayCommand { get; private set; }

    public ICommand StartSkeletonPlaybackCommmand { get; private set; }

    public ICommand StartSkeletonCaptureCommand { get; private set; }

    public ICommand StartBufferingVideoCommand { get; private set; }

    public ICommand StopBufferingVideoCommand { get; private set; }
    public ICommand StartBufferingPressureCommand { get; private set; }
    public ICommand StopBufferingPressureCommand { get; private set; }
    public ICommand StartBufferingForceCommand { get; private set; }
    public ICommand StopBufferingForceCommand { get; private set; }

    /// <summary>
    /// The pressure update controller and haptic playback children are exposed as interfaces so the
    /// view can bind to their members. No instance is created for either of them here.
    /// </summary>
    public IBufferBasedPressureUpdateControllerVM BufferBasedPressureUpdateControllerVM { get; private set; }

    public IHapticTriggerBasedHapDataPlaybackVM HapticTriggerBasedHapDataPlaybackVM { get; private set; }
}
