/*
 * Extends the typed HALCON setting with a numeric range read from the setting's range tuple. The
 * range is computed lazily and is dropped together with the value on Invalidate. A setting whose
 * typed definition lists possible values gets no range. ResetToDefaultValue writes the range's
 * default back through SetValue.
 */
using System.Runtime.CompilerServices;
using System.Text.Json.Serialization;
using HalconDotNet;
using MelraLin.Utils.Rx;
using MelraLin.Video.Halcon.Devices;
using MelraLin.Video.Halcon.Extensions;

namespace MelraLin.Video.Halcon.Settings;

public sealed class HSettingNumeric<T> : HSetting<T>
{
    private readonly ObservablePropertyLazy<NumericRange<T>?> _numericRange;
    private bool _isDisposed;

    public HSettingNumeric(
        HOpenScopeBase openScope,
        HSettingDef<T> settingDef,
        bool isEnabled)
        : base(openScope, settingDef, isEnabled)
    {
        _numericRange = new(() =>
        {
            // A list of possible values means an enumerated setting, so the range stays null.
            if (((HSettingDef<T>)Def).PossibleValues != null)
                return null;

            return ParseRange(_range.Value, Def);
        });
    }

    public IObservableProperty<NumericRange<T>?> NumericRange => _numericRange;

    public override void Invalidate(bool force = false)
    {
        base.Invalidate(force);

        if (force || IsDynamic)
        {
            _numericRange.Invalidate();
        }
    }

    /// <summary>
    /// Parse a range from possible halcon uses
    /// </summary>
    /// <exception cref="InvalidOperationException"> </exception>
    private static NumericRange<T>? ParseRange(HTuple? range, HSettingDef def)
    {
        if (range == null)
            return null;

        // even though range might not be defined
        // cast works, because its just a cast
        if (range.Type == HTupleType.INTEGER || range.Type == HTupleType.LONG)
        {
            var l = range.ToLArr();

            if (l.Length != 4) // this should never happen
                throw new InvalidOperationException($"{def.Key}_range value is not integer[4] ({def.Type})");

            // The four elements are read as default, min, max and increment. For example, [10, 0,
            // 100, 1] gives default 10 and steps of 1 from 0 to 100.
            var def_ = l[0];
            var min = l[1];
            var max = l[2];
            var inc = l[3];

            return new((T)(object)def_, (T)(object)min, (T)(object)max, (T)(object)inc);
        }

        if (range.Type == HTupleType.DOUBLE)
        {
            var d = range.ToDArr();

            if (d.Length != 4) // this should never happen
                throw new InvalidOperationException($"{def.Key}_range value is not double[4] ({def.Type})");

            var def_ = d[0];
            var min = d[1];
            var max = d[2];
            var inc = d[3];

            return new((T)(object)def_, (T)(object)min, (T)(object)max, (T)(object)inc);
        }

        // Any other tuple type, such as strings, yields no range.
        return null;
    }

    public void ResetToDefaultValue()
    {
        // Does nothing without a range. The write obeys the lock, CanSet and access checks of
        // SetValue, and its result is ignored.
        if (NumericRange.Value.HasValue)
        {
            SetValue(NumericRange.Value.Value.Default);
        }
    }

    public override void Dispose()
    {
        if (_isDisposed) return;
        // Runs once. The base is still disposed if disposing the range throws.
        try
        {
            _numericRange.Dispose();
        }
        finally
        {
            base.Dispose();
            _isDisposed = true;
        }
    }
}
