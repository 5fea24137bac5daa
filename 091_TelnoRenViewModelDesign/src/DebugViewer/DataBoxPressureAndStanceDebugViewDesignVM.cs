/*
 * Sets up fixed pressure shader options for the pressure and stance debug view at design time. It
 * chooses smooth rendering with custom levels and blur and the shader disabled.
 */
using MelraLin.MotionCatalyst.DomainModel.Video;

using TelnoRen.ViewModel.Interfaces.DebugViewer;
using TelnoRen.ViewModel.Interfaces.Settings.Camera;

namespace TelnoRen.ViewModel.Design.DebugViewer;

public sealed class DataBoxPressureAndStanceDebugViewDesignVM : IDataBoxPressureAndStanceDebugViewVM
{
    public DataBoxPressureAndStanceDebugViewDesignVM()
    {
        // The entry allows values from 1 to 256 in steps of 1 and starts at 5, enabled.
        PressureColorLevels = new SettingsEntryUIntVM
        {
            Enabled = true,
            Increment = 1,
            Max = 256,
            Min = 1,
            Value = 5,
        };
        // Custom values are switched on so that the custom level and blur figures below are the
        // ones shown.
        UseCustomPressureShaderColorLevels = true;
        UseCustomPressureShaderBlurSize = true;


        // smooth rendering only
        DisablePressureShaderColorStep = true;
        DisablePressureShaderBlurStep = true;
        
        // The shader is turned off on top of the step settings above, so all pressure shader flags
        // read true.
        DisablePressureShader = true;

        // Blur size 21 and 7 color levels feed the custom fields enabled above. The level count is
        // kept separate from PressureColorLevels, which is 5.
        CustomPressureShaderBlurSize = 21;
        CustomPressureShaderColorLevels = 7;
    }

    public SettingsEntryMinMaxValueVM<uint> PressureColorLevels { get; set; }
    public bool DisablePressureShader { get; set; }
    public bool DisablePressureShaderColorStep { get; set; }
    public bool UseCustomPressureShaderColorLevels { get; set; }
    public uint CustomPressureShaderColorLevels { get; set; }
    public uint CustomPressureShaderBlurSize { get; set; }
    public bool DisablePressureShaderBlurStep { get; set; }
    public bool UseCustomPressureShaderBlurSize { get; set; }
}
