/*
 * Wraps a HALCON device setting as a typed value of T, converting between HTuple and T through a
 * type converter. The current value lives in a HalconSettingObservable and the list of allowed
 * values in a lazily computed property. Both are recomputed after Invalidate; unless forced, this
 * happens only when the setting is dynamic. SetValue checks the definition and access rights
 * before it pushes a value.
 */
using HalconDotNet;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Rx;
using MelraLin.Video.Halcon.Devices;
using MelraLin.Video.Halcon.Extensions;
using TelnoRen.Utilities;

namespace MelraLin.Video.Halcon.Settings;

public class HSetting<T> : HSetting, IDisposable
{
    protected readonly IHalconTypeConverter<T> HalconTypeConverter;
    protected readonly ObservablePropertyLazy<T[]> _valuesT;
    protected readonly HalconSettingObservable<T> _valueT;
    private bool _isDisposed;
    private readonly DisposableGroup _subscriptions = new DisposableGroup();

    public HSetting(
        HOpenScopeBase openScope,
        HSettingDef<T> settingDef,
        IHalconTypeConverter<T>? halconTypeConverter = null,
        bool isEnabled = false)
        : base(openScope, settingDef, isEnabled)
    {
        // Falls back to the default converter when none is given. It must be set before the
        // observables below, which receive it.
        HalconTypeConverter = halconTypeConverter ?? new HalconTypeConverterDefault<T>();
        _valueT = new HalconSettingObservable<T>(_openScope, Def, _isLocked, _isEnabled, HalconTypeConverter, Access);
        _valuesT = new ObservablePropertyLazy<T[]>(InternalReadValues);
    }

    public HSetting(
        HOpenScopeBase openScope,
        HSettingDef settingDef,
        bool isEnabled = false,
        IHalconTypeConverter<T>? halconTypeConverter = null)
        : base(openScope, settingDef, isEnabled)
    {
        HalconTypeConverter = halconTypeConverter ?? new HalconTypeConverterDefault<T>();

        var genericType = typeof(T);
        var settingDefType = settingDef.Type;

        // An untyped definition must describe exactly T. For example, a definition of type double
        // used for HSetting<long> throws, with both types in the exception data.
        if (genericType != settingDefType)
        {
            throw new ArgumentException("Setting def type is not same as generic type")
                .AddData(genericType, "genericType")
                .AddData(settingDefType, "settingDefType");
        }

        _valueT = new HalconSettingObservable<T>(_openScope, Def, _isLocked, _isEnabled, HalconTypeConverter, Access);
        _valuesT = new ObservablePropertyLazy<T[]>(InternalReadValues);
    }

    public IObservableProperty<T> Value => _valueT;

    public IObservableProperty<T[]> Values => _valuesT;

    /// <summary>
    /// Marks the setting enabled first, so a refused write still leaves it enabled. Returns false
    /// when CanSet is explicitly false or Access lacks Write; a CanSet of null counts as allowed.
    /// </summary>
    public bool SetValue(T value)
    {
        IsEnabled.Value = true;

        if (Def.CanSet.HasValue && !Def.CanSet.Value)
            return false;

        // Writes require Write access.
        if (!Access.Value.HasFlag(HSettingAccess.Write))
            return false;

        _valueT.OnNext(value);
        return true;
    }

    public T PollValue()
    {
        InvalidateValue();
        return Value.Value;
    }

    private void InvalidateValue(bool force = false)
    {
        if (force || IsDynamic)
        {
            _valueT.Invalidate();
        }
    }

    public override HTuple RawValue
    {
        // Reads the current value straight from the observable and converts it to a tuple. The
        // setter converts back and pushes without the checks of SetValue.
        get => HalconTypeConverter.ToHalconType(_valueT.InternalReadValue());
        set => _valueT.OnNext(HalconTypeConverter.FromHalconType(value));
    }

    private void InvalidateValues(bool force = false)
    {
        if (force || IsDynamic)
        {
            _valuesT.Invalidate();
        }
    }

    /// <summary>
    /// Possible values from a typed definition take precedence. Otherwise the base's raw list is
    /// converted with CastMulti.
    /// </summary>
    protected virtual T[] InternalReadValues()
    {
        var def = Def as HSettingDef<T>;
        if (def?.PossibleValues != null)
            return def.PossibleValues;

        return _values.Value.CastMulti<T>();
    }

    public override void Invalidate(bool force = false)
    {
        base.Invalidate(force);
        InvalidateValue(force);
        InvalidateValues(force);
    }

    public override void Dispose()
    {
        if (_isDisposed) return;
        // Runs once. The base is disposed in finally, so it is released even if a child dispose
        // throws.
        try
        {
            _subscriptions.Dispose();
            _valueT.Dispose();
            _valuesT.Dispose();
        }
        finally
        {
            base.Dispose();
            _isDisposed = true;
        }
    }
}
