using System;

using MelraLin.MotionCatalyst.DomainModel.Video;
using MelraLin.Video.FFmpeg;

using MotionCatalyst.Logging;
using MotionCatalyst.Settings;

using ReactiveUI;

namespace TelnoRen.ViewModel.Menu;

/// <summary>
/// The switch that tells the program the NVIDIA driver has been patched to lift its limit on
/// concurrent hardware encoding sessions (the driver patch itself is applied outside the program).
/// It is kept in the video capture settings and handed to NvidiaSessionLimitPatcher, which the
/// encode scheduling reads to allow more NVENC encodes at once; while it is on, the encoder
/// settings show no session-limit warning. A failed save keeps the previous value and shows the
/// reason in NvidiaPatchError.
/// </summary>
public sealed class NvidiaSessionPatchVM : ReactiveObject, INvidiaSessionPatchVM
{
    private readonly ISettingsModel _settingsModel;
    private string _nvidiaPatchError;

    public NvidiaSessionPatchVM(ISettingsModel settingsModel)
    {
        _settingsModel = settingsModel ?? throw new ArgumentNullException(nameof(settingsModel));
        NvidiaSessionLimitPatcher.IsPatched = _settingsModel.Video.PatchNvidiaSessionLimit;
    }

    public string NvidiaPatchError
    {
        get => _nvidiaPatchError;
        private set => this.RaiseAndSetIfChanged(ref _nvidiaPatchError, value);
    }

    public bool PatchNvidiaSessionLimit
    {
        get => _settingsModel.Video.PatchNvidiaSessionLimit;
        set
        {
            bool previous = _settingsModel.Video.PatchNvidiaSessionLimit;
            try
            {
                _settingsModel.Video.UpdateAndSaveIfNeeded(v => v.PatchNvidiaSessionLimit, value);
                NvidiaSessionLimitPatcher.IsPatched = value;
                NvidiaPatchError = null;
            }
            catch (Exception e)
            {
                Log.VM.Error(e, "Failed to save the NVIDIA session limit patch setting");
                _settingsModel.Video.PatchNvidiaSessionLimit = previous;
                NvidiaPatchError = e.Message;
            }

            this.RaisePropertyChanged();
        }
    }

    public void Dispose()
    {
    }
}
