/*
 * Code-behind for a lesson preview window that plays media through a MediaPlayer element with a
 * play/pause toggle button, a position slider and mouse-wheel seeking, and opens modal child
 * dialogs when the bound view model raises its events. The toggle button holds the play state: the
 * Space key, the view model and the end-of-media handler only set IsChecked, and its Checked and
 * Unchecked handlers call Play or Pause. Once media opens with a known duration, a DispatcherTimer
 * copies the playback position into the slider, except while the slider is being dragged;
 * releasing the drag writes the slider value back as the position. Bind and Unbind must get the
 * same view model so every subscription is removed, and Dispose detaches and stops the timer.
 */
using System;
using System.Runtime;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using MelraLin.WpfFramework.Dialogs;
using MelraLin.WpfFramework.Managers;
using TelnoRen.ViewModel.Interfaces;
using MelraLin.WpfFramework.Controls;

namespace MotionCatalyst.Present.Dialogs;

public sealed partial class LessonPreviewDialog : CustomWindow, IBindWindow<ILessonPreviewDialogVM>, IDisposable
{
	/// <summary>
	/// Timer interval in milliseconds, so the slider is refreshed about 100 times a second.
	/// </summary>
	private const double DragInternal = 10.0;

	/// <summary>
	/// Created here but started only in MediaPlayerMediaOpened, after a duration is known.
	/// </summary>
	private readonly DispatcherTimer _timer = new() {Interval = TimeSpan.FromMilliseconds(DragInternal), };

	/// <summary>
	/// True from slider DragStarted to DragCompleted, so TimerTick does not pull the thumb back
	/// while the user moves it.
	/// </summary>
	private bool _isDragging;

	private bool _disposed;

	public LessonPreviewDialog()
	{
		InitializeComponent();

		_timer.Tick += TimerTick;

		// The player starts paused, so playback begins only when the toggle button is checked.
		MediaPlayer.Pause();

		MediaPlayer.MediaFailed += MediaPlayerMediaFailed;

		KeyDown += LessonPreviewDialogKeyDown;
	}

	/// <summary>
	/// The finalizer passes false, so it only sets the flag and never touches the timer.
	/// </summary>
	~LessonPreviewDialog() => Dispose(false);

	public void Dispose() => Dispose(true);

	/// <summary>
	/// The finally block sets the flag even if unsubscribing throws, so later calls do nothing.
	/// </summary>
	private void Dispose(bool isDisposing)
	{
		try
		{
			if(!_disposed)
			{
				if(isDisposing)
				{
					_timer.Tick -= TimerTick;
					_timer.Stop();
				}
			}
		}
		finally
		{
			_disposed = true;
		}
	}

	/// <summary>
	/// Subscribes eight handlers; each one is removed again only by Unbind with the same view model
	/// instance.
	/// </summary>
	public void Bind(ILessonPreviewDialogVM vm)
	{
		vm.ShowYoutubeDialog += ShowYouTubeDialog;

		vm.ShowYouTubeLoginDialog += ShowYouTubeLoginDialog;

		vm.ShowEmailDialog += ShowEmailDialog;

		vm.ShowOnlineUploadDialog += ShowOnlineUploadDialog;

		vm.ShowOnlineLoginDialog += ShowOnlineLoginDialog;

		vm.PausePlayback += VMPausePlayback;

		vm.StartPlayback += VMStartPlayback;

		vm.CloseMediaFile += VMOnCloseMediaFile;
	}

	private void VMOnCloseMediaFile()
	{
		MediaPlayer.Close();
	}

	public void Unbind(ILessonPreviewDialogVM vm)
	{
		vm.ShowYoutubeDialog -= ShowYouTubeDialog;

		vm.ShowYouTubeLoginDialog -= ShowYouTubeLoginDialog;

		vm.ShowEmailDialog -= ShowEmailDialog;

		vm.ShowOnlineUploadDialog -= ShowOnlineUploadDialog;

		vm.ShowOnlineLoginDialog -= ShowOnlineLoginDialog;

		vm.PausePlayback -= VMPausePlayback;

		vm.StartPlayback -= VMStartPlayback;

		vm.CloseMediaFile -= VMOnCloseMediaFile;
	}

	/// <summary>
	/// Shows the child dialog modally and pauses the player once it closes; the next four handlers
	/// follow the same pattern with other dialog types.
	/// </summary>
	private void ShowOnlineLoginDialog(IObvaNexLoginDialogVM dialogVM)
	{
		using var dialog = WindowManager.Instance.CreateChildWindow<ObvaNexLoginDialog, IObvaNexLoginDialogVM>(this, dialogVM);

		dialog.ShowDialog();

		MediaPlayer.Pause();
	}

	private void ShowOnlineUploadDialog(IUploadToObvaNexDialogVM vm)
	{
		using var dialog = WindowManager.Instance.CreateChildWindow<UploadToOnlineDialog, IUploadToObvaNexDialogVM>(this, vm);

		dialog.ShowDialog();

		MediaPlayer.Pause();
	}

	private void ShowEmailDialog(IQuickEmailVM vm)
	{
		using var dialog = WindowManager.Instance.CreateChildWindow<QuickEmailDialog, IQuickEmailVM>(this, vm);

		dialog.ShowDialog();

		MediaPlayer.Pause();
	}


	private void ShowYouTubeDialog(IUploadToYouTubeDialogVM vm)
	{
		using var dialog = WindowManager.Instance.CreateChildWindow<UploadToYouTubeDialog, IUploadToYouTubeDialogVM>(this, vm);

		dialog.ShowDialog();

		MediaPlayer.Pause();
	}

	private void ShowYouTubeLoginDialog(IGoogleSettingsVM vm)
	{
		using var dialog = WindowManager.Instance.CreateChildWindow<YouTubeSettingsDialog, IGoogleSettingsVM>(this, vm);

		dialog.ShowDialog();

		MediaPlayer.Pause();
	}

	/// <summary>
	/// Space flips the toggle button, whose handlers then play or pause; an indeterminate (null)
	/// IsChecked is left unchanged.
	/// </summary>
	private void LessonPreviewDialogKeyDown(object sender, KeyEventArgs e)
	{
		if(e.Key == Key.Space)
		{
			if(PlayPauseButton.IsChecked != null)
			{
				PlayPauseButton.IsChecked = !PlayPauseButton.IsChecked.Value;
			}
		}
	}

	/// <summary>
	/// Shows an error message, then closes the preview window.
	/// </summary>
	private void MediaPlayerMediaFailed(object sender, ExceptionRoutedEventArgs e)
	{
		MessageDialog.Current.ShowErrorDialog("Failed to open media","An error occurred while trying to open media.");

		Close();
	}

	private void TimerTick(object sender, EventArgs e)
	{
		if(!_isDragging)
		{
			// Slider units are milliseconds, matching the Maximum set in MediaPlayerMediaOpened.
			PositionSlider.Value = MediaPlayer.Position.TotalMilliseconds;
		}
	}

	private void VMPausePlayback()
	{
		PlayPauseButton.IsChecked = false;
	}

	private void VMStartPlayback()
	{
		PlayPauseButton.IsChecked = true;
	}

	/// <summary>
	/// If the media reports no duration, the timer never starts and the slider Maximum is not set.
	/// </summary>
	private void MediaPlayerMediaOpened(object sender, RoutedEventArgs e)
	{
		if(MediaPlayer.NaturalDuration.HasTimeSpan)
		{
			PositionSlider.Maximum = MediaPlayer.NaturalDuration.TimeSpan.TotalMilliseconds;

			_timer.Start();
		}
	}

	/// <summary>
	/// Rewinds to zero and clears the slider; unchecking the toggle runs PlayPauseButtonUnchecked,
	/// which pauses.
	/// </summary>
	private void MediaPlayerMediaEnded(object sender, RoutedEventArgs e)
	{
		MediaPlayer.Stop();

		MediaPlayer.Position = TimeSpan.FromMilliseconds(0);

		PositionSlider.Value = 0;

		PlayPauseButton.IsChecked = false;
	}

	private void SeekToMediaPosition(object sender, RoutedPropertyChangedEventArgs<double> e) { }

	private void PlayPauseButtonChecked(object sender, RoutedEventArgs e) => MediaPlayer.Play();

	private void PlayPauseButtonUnchecked(object sender, RoutedEventArgs e) => MediaPlayer.Pause();

	private void PositionSliderDragStarted(object sender, DragStartedEventArgs e)
	{
		_isDragging = true;
	}

	private void PositionSliderDragCompleted(object sender, DragCompletedEventArgs e)
	{
		// The seek happens only once, on release, using the slider value in milliseconds.
		MediaPlayer.Position = TimeSpan.FromMilliseconds(PositionSlider.Value);

		_isDragging = false;
	}

	/// <summary>
	/// Pauses playback, then steps 2% of the duration per wheel event: forward for a positive
	/// Delta, back for a negative one. For example, a 300000 ms clip moves 6000 ms. The result is
	/// clamped to the range 0 to duration. A zero Delta leaves the position where it was but still
	/// pauses. Nothing happens when the duration is unknown.
	/// </summary>
	private void MouseWheelChanged(object sender, MouseWheelEventArgs e)
	{
		var duration = MediaPlayer.NaturalDuration;

		if(duration.HasTimeSpan)
		{
			MediaPlayer.Pause();

			PlayPauseButton.IsChecked = false;

			if(e.Delta > 0)
			{
				MediaPlayer.Position = MediaPlayer.Position + TimeSpan.FromMilliseconds(duration.TimeSpan.TotalMilliseconds * 0.02);
			}
			else if(e.Delta < 0)
			{
				MediaPlayer.Position = MediaPlayer.Position - TimeSpan.FromMilliseconds(duration.TimeSpan.TotalMilliseconds * 0.02);
			}

			if(MediaPlayer.Position.TotalMilliseconds > duration.TimeSpan.TotalMilliseconds)
			{
				MediaPlayer.Position = TimeSpan.FromMilliseconds(duration.TimeSpan.TotalMilliseconds);
			}

			if(MediaPlayer.Position.TotalMilliseconds < 0)
			{
				MediaPlayer.Position = TimeSpan.FromMilliseconds(0);
			}
		}
	}
}
