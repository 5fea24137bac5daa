/*
 * Represents a command parameter: the setting's value is a delegate that writes 1 to the key, and
 * Do does the same directly. The private converter hands back one cached delegate for every read.
 * Its ToHalconType returns null, so the command runs only by invoking the delegate or Do.
 */
using System;
using HalconDotNet;
using MelraLin.Video.Halcon.Devices;
using MelraLin.Video.Halcon.Extensions;

namespace MelraLin.Video.Halcon.Settings;

public sealed class HSettingAction : HSetting<Action>
{
    public HSettingAction(HOpenScopeBase openScope, HSettingDef<bool> settingDef, bool isEnabled = false) : base(
        openScope, settingDef, isEnabled, new HalconTypeConverterAction(openScope, settingDef))
    {
    }

    public HSettingAction(HOpenScopeBase openScope, HSettingDef settingDef, bool isEnabled = false) : base(openScope,
        settingDef, isEnabled, new HalconTypeConverterAction(openScope, settingDef))
    {
    }

    /// <summary>
    /// Returning null means a command offers no list of possible values.
    /// </summary>
    protected override Action[]? InternalReadValues()
    {
        return null;
    }

    public void Do()
    {
        _openScope.AcqHandle.SetParam<int>(Def.Key, 1);
    }

    private sealed class HalconTypeConverterAction : IHalconTypeConverter<Action>
    {
        private readonly HOpenScopeBase _openScope;
        private readonly HSettingDef _settingDef;
        private Action? _action;

        public HalconTypeConverterAction(HOpenScopeBase openScopeBase, HSettingDef settingDef)
        {
            _openScope = openScopeBase;
            _settingDef = settingDef;
        }

        public Action FromHalconType(HTuple tuple)
        {
            return _action ??= Do;
        }

        public HTuple ToHalconType(Action val)
        {
            return null!;
        }

        private void Do()
        {
            _openScope.AcqHandle.SetParam<int>(_settingDef.Key, 1);
        }
    }
}
