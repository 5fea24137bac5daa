/*
 * Debug overrides for the pressure shader. Bools disable the whole shader, its color-step or its
 * blur step. Each Use flag pairs with a custom uint value for color levels or blur size.
 * PressureColorLevels is a min/max settings entry over uint.
 */
using TelnoRen.ViewModel.Interfaces.Settings.Camera;

namespace TelnoRen.ViewModel.Interfaces.DebugViewer;

public interface IDataBoxPressureAndStanceDebugViewVM 
{
    Settings.Camera.SettingsEntryMinMaxValueVM<uint> PressureColorLevels { get; set; }

    bool DisablePressureShader { get; set; }
    bool DisablePressureShaderColorStep { get; set; }
    bool UseCustomPressureShaderColorLevels { get; set; }

    uint CustomPressureShaderColorLevels { get; set; }


    uint CustomPressureShaderBlurSize { get; set; }
    bool DisablePressureShaderBlurStep { get; set; }
    bool UseCustomPressureShaderBlurSize { get; set; }

}
