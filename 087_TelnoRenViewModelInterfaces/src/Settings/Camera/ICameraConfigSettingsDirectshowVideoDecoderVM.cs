/*
 * Exposes video decoder state as settings entries (lines detected, output enable, signal detected,
 * TV format and VCR input), plus a parameterless Update.
 */
namespace TelnoRen.ViewModel.Interfaces.Settings.Camera;

public interface ICameraConfigSettingsDirectshowVideoDecoderVM
{
    SettingsEntryIntVM LinesDetected { get; }
    SettingsEntryBoolVM OutputEnable { get; }
    SettingsEntryBoolVM SignalDetected { get; }
    SettingsEntryEnumerationVM TVFormat { get; }
    SettingsEntryBoolVM VCRInput { get; }

    void Update();
}
