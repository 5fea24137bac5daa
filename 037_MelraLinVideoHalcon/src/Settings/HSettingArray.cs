/*
 * Holds a parameter whose value is a tuple of T, converted element by element by
 * HalconTypeConverterArray. The untyped constructor requires the definition's array element type
 * to equal T.
 */
using System;
using HalconDotNet;
using MelraLin.Utils.Extensions;
using MelraLin.Video.Halcon.Devices;

namespace MelraLin.Video.Halcon.Settings;

public class HSettingArray<T> : HSetting<T[]>
{
    private bool _isDisposed;

    public HSettingArray(HOpenScopeBase openScope, HSettingDef<T> settingDef, bool isEnabled) : base(openScope,
        settingDef, isEnabled, new HalconTypeConverterArray<T>())
    {
    }

    public HSettingArray(HOpenScopeBase openScope, HSettingDef settingDef, bool isEnabled) : base(openScope, settingDef,
        isEnabled, new HalconTypeConverterArray<T>())
    {
        var genericType = typeof(T);
        var settingDefType = settingDef.Type;

        if (settingDefType == null)
            throw new ArgumentException("SettingDef has no Type");

        var arrayElementType = settingDefType.GetElementType();

        // For example, Def.Type double[] with T int throws here, with both types attached as
        // exception data.
        if (genericType != arrayElementType)
            throw new ArgumentException("Setting def type is not same as generic type").AddData(genericType,
                nameof(genericType)).AddData(arrayElementType, "settingDefType");
    }

    protected override T[][]? InternalReadValues()
    {
        return null;
    }

    public override void Dispose()
    {
        if (_isDisposed)
            return;

        try { }
        finally
        {
            base.Dispose();
            _isDisposed = true;
        }
    }
}
