/*
 * Exposes the demosaic algorithm as an enumeration entry over DemosaicAlgorithmEnum, together with
 * a reset command; the interface is disposable.
 */
using System.Collections.Immutable;
using System.Windows.Input;
using MelraLin.Collect.Core;
using ReactiveUI;
using MelraLin.Video.Core;
using Splat;

namespace TelnoRen.ViewModel.Interfaces.Settings.Camera;

public interface ICameraSettingsEntryDemosaicVM: IDisposable
{
    SettingsEntryEnumerationVM<DemosaicAlgorithmEnum> Algorithm { get; }
    ICommand ResetToDefaultsCommand { get; }
}
