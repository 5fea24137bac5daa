/*
 * Holds debug switches for a pressure shader: one disables it entirely, others disable its colour
 * or blur step, and two flags pair with custom values for colour levels and blur size.
 */
namespace MotionCatalyst.Settings.Hardware;

public class COGBoxDebugSettings
{
    public COGBoxDebugSettings()
    {
        this.DisablePressureShaderColorStep = false;
        this.DisablePressureShaderBlurStep = false;
        this.DisablePressureShader = false;
        this.UseCustomPressureShaderColorLevels = false;
        this.UseCustomPressureShaderBlurSize = false;
        // The custom values are seeded with 5 and 14 even though both Use flags start false.
        this.CustomPressureShaderColorLevels = 5;
        this.CustomPressureShaderBlurSize = 14;
    }

    public bool DisablePressureShader { get; set; }

    public bool DisablePressureShaderColorStep { get; set; }

    public bool DisablePressureShaderBlurStep { get; set; }

    public bool UseCustomPressureShaderBlurSize { get; set; }

    public bool UseCustomPressureShaderColorLevels { get; set; }

    public uint CustomPressureShaderColorLevels { get; set; }

    public uint CustomPressureShaderBlurSize { get; set; }
}
