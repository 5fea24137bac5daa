using System.Windows.Input;
using MelraLin.Collect.Core.Video;
using ReactiveUI;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.Settings.Camera;
using ICameraSettingsEntryMirrorRotateVM = TelnoRen.ViewModel.Interfaces.Settings.Camera.ICameraSettingsEntryMirrorRotateVM;

namespace TelnoRen.ViewModel.Settings.Camera;

/// <summary>
/// Supplies the common parameters needed for the camera mirror and rotate filter settings
/// </summary>
public sealed class CameraSettingsEntryMirrorRotateVM
: ReactiveObject
, ICameraSettingsEntryMirrorRotateVM
{
	private ICommand _rotate90CCWCommand = null!;
	private ICommand _rotate90CWCommand = null!;
	private bool _flipImage;
	private bool _mirrorImage;

	/// <summary>
	/// Gets or sets the camera session for which the camera settings apply
	/// </summary>
	public VideoSource VideoSource { get; set; }

	/// <summary>
	/// Initializes a new instance of the <see cref="CameraSettingsEntryMirrorRotateVM" /> class
	/// </summary>
	public CameraSettingsEntryMirrorRotateVM(VideoSource videoSource)
	{
		VideoSource = videoSource;
	}

	/// <summary>
	/// Gets the command to rotate the image 90 degrees counter-clockwise
	/// </summary>
	public ICommand Rotate90CCWCommand
		// ReSharper disable once ConvertToLambdaExpression
		=> _rotate90CCWCommand ??= ReactiveCommand.Create(() =>
		{
			HandleRotateChange( -90 );
		});

	/// <summary>
	/// Gets the command to rotate the image 90 degrees clockwise
	/// </summary>
	public ICommand Rotate90CWCommand
		// ReSharper disable once ConvertToLambdaExpression
		=> _rotate90CWCommand ??= ReactiveCommand.Create(() =>
		{
			HandleRotateChange( 90 );
		});

	private void HandleRotateChange( int i )
	{
		// Steps are ±90; the remainder keeps the value within -270..270, e.g. 0 - 90 gives -90 and
		// 270 + 90 gives 0; C# % keeps the sign, so negative angles remain.
		VideoSource.SettingsCommon.Rotate += i;
		VideoSource.SettingsCommon.Rotate %= 360;
		VideoSource.UpdateProcessingTransforms();
	}

	/// <summary>
	/// Gets or sets a value indicating whether to activate the image flip filter
	/// </summary>
	public bool FlipImage
	{
		// The getter reloads the field from settings so the comparison in the setter is against
		// the live value, not a stale copy.
		get => _flipImage = VideoSource.SettingsCommon.Flip;
		set
		{
			var previousValue = _flipImage = VideoSource.SettingsCommon.Flip;
			this.RaiseAndSetIfChanged(ref _flipImage, value);
			// Writes and refreshes only on a real change, avoiding a needless transform rebuild
			// when bindings set the same value.
			if (!Equals(previousValue, value))
			{
				VideoSource.SettingsCommon.Flip = value;
				VideoSource.UpdateProcessingTransforms();
			}
		}
	}

	/// <summary>
	/// Gets or sets a value indicating whether to activate the image mirror filter
	/// </summary>
	public bool MirrorImage
	{
		// Same reload-on-read as FlipImage, so changes made elsewhere to Mirror show up on the
		// next read.
		get => _mirrorImage = VideoSource.SettingsCommon.Mirror;
		set
		{
			var previousValue = _mirrorImage = VideoSource.SettingsCommon.Mirror;
			this.RaiseAndSetIfChanged(ref _mirrorImage, value);
			if (!Equals(previousValue, value))
			{
				VideoSource.SettingsCommon.Mirror = value;
				VideoSource.UpdateProcessingTransforms();
			}
		}
	}
}
