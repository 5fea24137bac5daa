/*
 * Wraps an embedded shader source and, for any debug mode other than Off, prepends preprocessor
 * defines so the HLSL compiles with debug output chosen by the mode's integer value.
 */
using System.Globalization;

using MelraLin.Video.Core;
using MelraLin.Video.Filtering.DirectX.EffectSystem;

namespace MelraLin.Video.Filtering.DirectX.Effects;

internal sealed class TemporalDenoiseTdn1ShaderSource(
    VideoTemporalDenoiseDebugModeEnum debugMode,
    string shaderSourceName,
    string functionName) : ShaderSourceEmbeddedResource(shaderSourceName, functionName)
{
    private readonly VideoTemporalDenoiseDebugModeEnum _debugMode = debugMode;

    public override string GetShader()
    {
        var baseShader = base.GetShader();

        if (_debugMode == VideoTemporalDenoiseDebugModeEnum.Off)
        {
            return baseShader;
        }

        // Example: a mode whose integer value is 2 yields "#define TDN_DEBUG 1" and "#define
        // TDN_DEBUG_MODE 2" ahead of the source; invariant culture keeps the number's digits
        // independent of locale.
        return $"#define TDN_DEBUG 1\n#define TDN_DEBUG_MODE {((int)_debugMode).ToString(CultureInfo.InvariantCulture)}\n\n{baseShader}";
    }
}
