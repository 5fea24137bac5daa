using MelraLin.Collect.Core;
using MelraLin.Collect.Core.ForcePlate;
using MotionCatalyst.Logging;
using MotionCatalyst.Settings.Hardware;
using ReactiveUI;
using System;
using System.Windows.Input;

namespace TelnoRen.ViewModel.Dialogs.SensorPlateConfiguration;

/// <summary>
/// Handles transformations (horizontal rotation) of a <see cref="IForcePlateDevice"/>.
/// </summary>
/// <seealso cref="Interfaces.IHardwareDeviceTransformationForcePlateVM" />
public sealed class HardwareDeviceTransformationForcePlateVM : ReactiveObject, Interfaces.IHardwareDeviceTransformationForcePlateVM
{
    private const int DefaultRotationDegrees = 180;
    private const int RotationStep = 90;

    private readonly global::MotionCatalyst.Settings.Hardware.ForcePlateDeviceSettings _deviceSettings;
    private readonly HardwareSettings _hardwareSettings;
    private readonly int _supportedRotationDegrees;

    private string? _rotationText;

    private bool _isDisposed;

    /// <summary>Initializes a new instance of the <see cref="HardwareDeviceTransformationForcePlateVM"/> class.</summary>
    /// <param name="device">The device to create the object for.</param>
    /// <param name="hardwareSettings">The hardware settings.</param>
    public HardwareDeviceTransformationForcePlateVM(IForcePlateDevice device, HardwareSettings hardwareSettings)
    {
        ArgumentNullException.ThrowIfNull(device);

        _hardwareSettings = hardwareSettings ?? throw new ArgumentNullException(nameof(hardwareSettings));
        DeviceId = device.Identifier;
        _deviceSettings = hardwareSettings.GetForcePlateSettings(device.Identifier);
        _supportedRotationDegrees = ResolveRotationStep(device.Identifier);

        RotateCommand = ReactiveCommand.Create(RotateEntireCcw);
    }

    /// <summary>
    /// Returns the rotation step in degrees: 180 when the identifier is not a parsable Torbetro
    /// identifier or the plate is not square, and 90 only for square plates.
    /// </summary>
    private static int ResolveRotationStep(ForcePlateIdentifier identifier)
    {
        if (!ForcePlateIdentifierTorbetro.TryParseFromIdentifier(identifier, out _, out _, out var activeSurfaceSize))
        {
            return DefaultRotationDegrees;
        }

        // Rectangular plates rotate in half turns, square plates in quarter turns.
        if (Math.Abs(activeSurfaceSize.X.Millimeters - activeSurfaceSize.Y.Millimeters) > 1.0d)
        {
            return DefaultRotationDegrees;
        }

        return RotationStep;
    }

    /// <inheritdoc/>
    public void Dispose()
    {
        if (_isDisposed)
        {
            return;
        }

        // The try block is empty; the flag in finally is the only effect of disposing.
        try
        {
        }
        finally
        {
            _isDisposed = true;
        }
    }

    /// <inheritdoc/>
    public bool CanFlip => false;

    /// <inheritdoc/>
    public bool CanMirror => false;

    /// <inheritdoc/>
    public ForcePlateIdentifier DeviceId { get; }

    /// <inheritdoc/>
    public bool IsFlipped { get; set; }

    /// <inheritdoc/>
    public bool IsMirrored { get; set; }

    /// <inheritdoc/>
    public ICommand RotateCommand { get; }

    /// <inheritdoc/>
    public string? RotationText
    {
        get => _rotationText;
        private set => this.RaiseAndSetIfChanged(ref _rotationText, value);
    }

    /// <inheritdoc/>
    public int SupportedRotationDegrees => _supportedRotationDegrees;

    private void RotateEntireCcw()
    {
        // RotateCcw only grows and is never wrapped, so three presses from 0 on a square plate
        // give 270 and a fourth gives 360 rather than 0.
        _deviceSettings.RotateCcw += SupportedRotationDegrees;
        // RotationText stays null until the first rotation, since the constructor never sets it
        // from the stored value.
        RotationText = $"{_deviceSettings.RotateCcw}º";

        // Every rotation persists all hardware settings immediately.
        _hardwareSettings.Save();
    }
}
