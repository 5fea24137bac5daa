/*
 * Lists encoder profiles with a settable selected profile. It holds the performance test and
 * INvidiaSessionPatchVM sub-models, plus read-only flags for an encoder session limit warning and
 * a driver warning.
 */
using System.Collections.ObjectModel;
using MelraLin.MotionCatalyst.DomainModel.Video;

namespace TelnoRen.ViewModel.Interfaces;

public interface IVideoEncoderSettingsVM : IDisposable
{
    ReadOnlyObservableCollection<IVideoEncoderProfileVM> Profiles { get; }
    IVideoEncoderProfileVM SelectedProfile { get; set; }
    IVideoEncoderPerformanceTestVM PerformanceTest { get; }
    INvidiaSessionPatchVM NvidiaSessionPatchVM { get; }
    bool ShowEncoderSessionLimitWarning { get; }
    bool ShowNvidiaDriverWarning { get; }
}
