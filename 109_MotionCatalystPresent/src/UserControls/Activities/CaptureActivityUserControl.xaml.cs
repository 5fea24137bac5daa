/*
 * Plays a video in MediaPlayer through a play/pause toggle button and follows the
 * capture-description view model set as its data context. The constructor and every
 * DataContextChanged call Bind and Unbind, which subscribe and unsubscribe OnCloseMediaFile on the
 * model's CloseMediaFile event. When that event fires, playback is paused and rewound. Newly
 * opened media also starts paused at zero, and playback loops back to the start when the media
 * ends.
 */
using System.Windows;
using MelraLin.WpfFramework.Managers;
using TelnoRen.ViewModel.Interfaces.Assessment;

namespace MotionCatalyst.Present.UserControls.Activities;

public sealed partial class CaptureActivityUserControl :
  IBindUserControl<IActivityCaptureDescriptionVM>
{
  public CaptureActivityUserControl()
  {
    InitializeComponent();
    if(DataContext is IActivityCaptureDescriptionVM vm)
    {
      Bind(vm);
    }
    DataContextChanged += ActivityCaptureDescriptionVMContextChanged;
    // Playback starts paused until the user checks the toggle button.
    MediaPlayer.Pause();
  }

  void ActivityCaptureDescriptionVMContextChanged(object sender, DependencyPropertyChangedEventArgs e)
  {
    if(e.OldValue is IActivityCaptureDescriptionVM oldVM)
    {
      Unbind(oldVM);
    }
    if(e.NewValue is IActivityCaptureDescriptionVM newVM)
    {
      Bind(newVM);
    }
  }
  IActivityCaptureDescriptionVM? _vm;

  public void Bind(IActivityCaptureDescriptionVM newValue)
  {
    _vm = newValue;
    if(_vm==null) return;

    newValue.CloseMediaFile += OnCloseMediaFile;
  }

  public void Unbind(IActivityCaptureDescriptionVM vm)
  {
    // Unbinding a different instance than the stored one throws, and when nothing is stored the
    // call does nothing.
    if(_vm != null && !ReferenceEquals(_vm, vm))
    {
      throw new ArgumentException("vm argument is not same as already bound vm");
    }
    if(_vm != null)
    {
      vm.CloseMediaFile -= OnCloseMediaFile;
    }
  }

  /// <summary>
  /// Stop media file if viewmodel requests (editing an activity and need to close the file, other flows too)
  /// </summary>
  void OnCloseMediaFile()
  {
    MediaPlayer.Pause();
    MediaPlayer.Position = TimeSpan.FromMilliseconds(0);
    PlayPauseButton.IsChecked = false;
  }

  void MediaPlayerMediaOpened(object sender, RoutedEventArgs e)
  {
    MediaPlayer.Pause();
    MediaPlayer.Position = TimeSpan.FromMilliseconds(0);
    PlayPauseButton.IsChecked = false;

  }

  void MediaPlayerMediaEnded(object sender, RoutedEventArgs e)
  {
    // Rewinding before Play restarts the video from the beginning, and checking the button keeps
    // it in the playing state.
    MediaPlayer.Position = TimeSpan.FromMilliseconds(0);
    MediaPlayer.Play();
    PlayPauseButton.IsChecked = true;
  }

  void PlayPauseButtonChecked(object sender, RoutedEventArgs e)
  {
    PlayPauseButton.IsChecked = true;
    MediaPlayer.Play();
  }

  void PlayPauseButtonUnchecked(object sender, RoutedEventArgs e)
  {
    PlayPauseButton.IsChecked = false;
    MediaPlayer.Pause();
  }
}
