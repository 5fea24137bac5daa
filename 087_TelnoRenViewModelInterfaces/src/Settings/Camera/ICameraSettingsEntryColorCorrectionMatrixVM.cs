/*
 * Configures the colour correction matrix: enable and clamp-output flags, a mode, a sensor type
 * picked from a read-only list of available types, read-only flags for auto and custom mode, and a
 * reset command.
 */
using System.Collections.Generic;
using System.Windows.Input;
using MelraLin.Video.Core;

namespace TelnoRen.ViewModel.Interfaces.Settings.Camera;

public interface ICameraSettingsEntryColorCorrectionMatrixVM
{

    bool Enable { get; set; }
    bool ClampOutput { get; set; }
    MelraLin.Collect.Core.Video.VideoColorCorrectionMatrixFilterSettings.CcmMode Mode { get; set; }
    MelraLin.Video.Core.CameraSensorDatabase.SensorType SensorType { get; set; }
    IReadOnlyList<CameraSensorDatabase.SensorType> AvailableSensorTypes { get; }
    bool IsAutoMode { get; }
    bool IsCustomMode { get; }
    ICommand ResetToDefaultsCommand { get; }
}
