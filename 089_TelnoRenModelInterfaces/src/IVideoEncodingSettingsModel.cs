using DynamicData;
using MelraLin.Utils.Rx;
using MelraLin.Video.Core.Filtering;

namespace TelnoRen.Model.Interfaces;

public interface IVideoEncodingSettingsModel
{
    IObservableList<IVideoEncoderProfile> EncoderProfiles { get; }
    /// <summary>
    /// Emits the current profile without blocking the reader.
    /// </summary>
    INonBlockingObservable<IVideoEncoderProfile> SelectedEncoderProfile { get; }
    FilteringDebugSettings FilterChainSettings { get; }

    /// <summary>
    /// Vendor of the Direct3D 11 adapter the recording encoders see, resolved from the
    /// Video Recording adapter preference in Settings → Computer. <c>NVIDIA</c> or
    /// <c>Intel</c> for those adapters, <c>AMD</c> for anything else (integrated AMD, or
    /// the renderer-preference fallback — recording copies are now GPU-side, so the copy
    /// iGPU hazards that fallback was a workaround for are gone). Empty until the
    /// selection reaches settings.
    /// </summary>
    string RecordingAdapterVendor { get; }

    /// <summary>
    /// The chosen profile is then emitted through SelectedEncoderProfile.
    /// </summary>
    void SelectEncoderProfile(IVideoEncoderProfile profile);
}
