/*
 * Supplies the pixel shader source and, unless debug mode is Off, prepends LTM_DEBUG and
 * LTM_DEBUG_MODE defines so the shader compiles its debug path.
 */
using System.Globalization;
using MelraLin.Video.Core;
using MelraLin.Video.Filtering.DirectX.EffectSystem;

namespace MelraLin.Video.Filtering.DirectX.Effects;

internal sealed class LocalToneMapShaderSource : ShaderSourceEmbeddedResource
{
    private readonly VideoLocalToneMapDebugModeEnum _debugMode;

    public LocalToneMapShaderSource(VideoLocalToneMapDebugModeEnum debugMode,
                                    string shaderSourceName,
                                    string functionName)
        : base(shaderSourceName, functionName)
    {
        _debugMode = debugMode;
    }

    public override string GetShader()
    {
        var source = base.GetShader();
        if (_debugMode == VideoLocalToneMapDebugModeEnum.Off)
        {
            return source;
        }

        // Invariant culture gives plain digits whatever the thread culture is; a mode whose value
        // is 2 yields LTM_DEBUG_MODE 2.
        var modeValue = ((int)_debugMode).ToString(CultureInfo.InvariantCulture);
        return $"#define LTM_DEBUG 1\n" +
               $"#define LTM_DEBUG_MODE {modeValue}\n\n" +
               source;
    }
}
