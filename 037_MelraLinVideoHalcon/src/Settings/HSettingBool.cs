/*
 * Holds an on/off parameter stored on the device as integer 1 or 0.
 */
using System.Linq;
using MelraLin.Video.Halcon.Devices;
using MelraLin.Video.Halcon.Extensions;

namespace MelraLin.Video.Halcon.Settings;

public sealed class HSettingBool : HSetting<bool>
{
    public HSettingBool(HOpenScopeBase openScope, HSettingDef<bool> settingDef, bool isEnabled = false) : base(
        openScope, settingDef, new HalconTypeConverterBool(), isEnabled)
    {
    }

    public HSettingBool(HOpenScopeBase openScope, HSettingDef settingDef, bool isEnabled = false) : base(openScope,
        settingDef, isEnabled, new HalconTypeConverterBool())
    {
    }

    /// <summary>
    /// Typed definitions supply their own possible values first. Otherwise the device "_values"
    /// tuple maps 1 to true, so [0,1] becomes [false,true].
    /// </summary>
    protected override bool[]? InternalReadValues()
    {
        if (Def is HSettingDef<bool> { PossibleValues: { } values })
            return values;

        return _values.Value?.CastMulti<long>()?.Select(v => v == 1).ToArray();
    }
}
