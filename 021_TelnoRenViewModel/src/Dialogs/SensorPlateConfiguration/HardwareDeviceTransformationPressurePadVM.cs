/*
 * Models a pressure pad's horizontal rotation as a pair of flip and mirror flags stored in the
 * device's hardware settings, where both flags set together mean a 180° turn. The flag properties
 * read and write the settings fields directly and save after every set. The rotate command toggles
 * both flags, saves once and raises their notifications. A reactive pipeline over the two flags
 * keeps RotationText in step.
 */
using MelraLin.Collect.Core.PressurePad;
using MotionCatalyst.Logging;
using MotionCatalyst.Settings.Hardware;
using ReactiveUI;
using System;
using System.Reactive.Linq;
using System.Windows.Input;

namespace TelnoRen.ViewModel.Dialogs.SensorPlateConfiguration;

/// <summary>
/// Handles transformations (horizontal rotation) of a <see cref="IPressurePadDevice"/>.
/// </summary>
/// <seealso cref="Interfaces.IHardwareDeviceTransformationPressurePadVM" />
public sealed class HardwareDeviceTransformationPressurePadVM : ReactiveObject, Interfaces.IHardwareDeviceTransformationPressurePadVM
{
    /// <summary>
    /// Only half turns exist, because flipping and mirroring together equal a 180° rotation.
    /// </summary>
    private const int RotationAngleWhenPressurePadRotated = 180;
    private const int DefaultRotationDegrees = 0;

    private readonly PressurePadDeviceSettings _deviceSettings;
    private readonly HardwareSettings _hardwareSettings;
    private readonly ObservableAsPropertyHelper<string?> _rotationTextProp;

    private bool _isDisposed;

    /// <summary>Initializes a new instance of the <see cref="HardwareDeviceTransformationPressurePadVM"/> class.</summary>
    /// <param name="device">The device to create the object for.</param>
    /// <param name="hardwareSettings">The hardware settings.</param>
    public HardwareDeviceTransformationPressurePadVM(IPressurePadDevice device, HardwareSettings hardwareSettings)
    {
        ArgumentNullException.ThrowIfNull(device);

        _hardwareSettings = hardwareSettings ?? throw new ArgumentNullException(nameof(hardwareSettings));
        DeviceId = device.Identifier;
        _deviceSettings = hardwareSettings.GetPressurePadSettings(device.Identifier);

        RotateCommand = ReactiveCommand.Create(RotateEntireCcw);

        // Only both flags set gives 180, while one flag alone gives 0; for example, Flip true and
        // Mirror false yields "0º".
        _rotationTextProp =
            this.WhenAnyValue(v => v.IsFlipped, v => v.IsMirrored, (f, m) => f && m ? RotationAngleWhenPressurePadRotated : DefaultRotationDegrees)
            .Select(v => $"{v}º")
            .Catch<string, Exception>(e =>
            {
                // Returning an empty sequence ends the stream, so after an error RotationText
                // keeps its last value.
                Log.VM.Error(e, "Error when retrieving the rotation text");
                return Observable.Empty<string>();
            })
            .ToProperty(this, vm => vm.RotationText);
    }

    /// <inheritdoc/>
    public void Dispose()
    {
        if (_isDisposed)
        {
            return;
        }

        // The finally block marks the instance disposed even if disposing the helper throws, so a
        // second Dispose returns at once.
        try
        {
            _rotationTextProp.Dispose();
        }
        finally
        {
            _isDisposed = true;
        }
    }

    /// <inheritdoc/>
    public bool CanFlip => true;

    /// <inheritdoc/>
    public bool CanMirror => true;

    /// <inheritdoc/>
    public PressurePadIdentifier DeviceId { get; }

    /// <inheritdoc/>
    public bool IsFlipped
    {
        get => _deviceSettings.Flip;
        set
        {
            // The settings field is passed by ref so the stored value itself changes, and Save
            // runs even when the value was unchanged.
            this.RaiseAndSetIfChanged(ref _deviceSettings.Flip, value);
            _hardwareSettings.Save();
        }
    }

    /// <inheritdoc/>
    public bool IsMirrored
    {
        get => _deviceSettings.Mirror;
        set
        {
            this.RaiseAndSetIfChanged(ref _deviceSettings.Mirror, value);
            _hardwareSettings.Save();
        }
    }

    /// <inheritdoc/>
    public ICommand RotateCommand { get; }

    /// <inheritdoc/>
    public string? RotationText => _rotationTextProp.Value;

    /// <inheritdoc/>
    public int SupportedRotationDegrees => RotationAngleWhenPressurePadRotated;

    private void RotateEntireCcw()
    {
        // The fields are toggled directly rather than through the setters, so the settings are
        // saved once instead of twice.
        _deviceSettings.Flip = !_deviceSettings.Flip;
        _deviceSettings.Mirror = !_deviceSettings.Mirror;

        _hardwareSettings.Save();

        // The direct writes raise no notifications, so these calls let bindings and the
        // RotationText pipeline see the new flags.
        this.RaisePropertyChanged(nameof(IsMirrored));
        this.RaisePropertyChanged(nameof(IsFlipped));
    }
}
