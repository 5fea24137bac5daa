/*
 * Binds one device parameter to an observable property. Pushing a value writes it to the device,
 * converted through the type converter, only when the setting is not read-only and is enabled, and
 * then publishes it to subscribers. Invalidate reads the device only when access includes Read,
 * and publishes that value through base.OnNext, so nothing is written back. The constructor
 * subscribes to both flag streams before its first Invalidate, so that first read happens at
 * construction.
 */
using System;
using HalconDotNet;
using MelraLin.Utils.Rx;
using MelraLin.Video.Halcon.Devices;
using MelraLin.Video.Halcon.Extensions;

namespace MelraLin.Video.Halcon.Settings;

public sealed class HalconSettingObservable<T> : ObservablePropertyLocked<T>
{
    private readonly HOpenScopeBase _openScope;
    private readonly IObservableProperty<HSettingAccess> _access;
    private readonly IHalconTypeConverter<T> _typeConverter;
    private bool _isEnabled;
    private readonly IDisposable _isEnabledSubscription;
    private bool _isReadOnly;
    private readonly IDisposable _readOnlySubscription;
    private bool _isDisposed;

    public HalconSettingObservable(HOpenScopeBase openScope, HSettingDef def,
        IObservable<bool> readOnlyEnableObservable, IObservable<bool> isEnabledObservable,
        IHalconTypeConverter<T> typeConverter,
        IObservableProperty<HSettingAccess> access) : base(default, readOnlyEnableObservable)
    {
        Def = def;
        ArgumentNullException.ThrowIfNull(def);

        // Until this stream emits, _isEnabled keeps its default of false and writes are skipped.
        _isEnabledSubscription = isEnabledObservable.Subscribe(v => _isEnabled = v);
        _readOnlySubscription = readOnlyEnableObservable?.Subscribe(v => _isReadOnly = v);
        _openScope = openScope ?? throw new ArgumentNullException(nameof(openScope));
        _access = access ?? throw new ArgumentNullException(nameof(access));
        _typeConverter = typeConverter ?? new HalconTypeConverterDefault<T>();

        Invalidate();
    }

    public override void Dispose()
    {
        if (_isDisposed)
            return;

        try
        {
            _isEnabledSubscription.Dispose();
            _readOnlySubscription?.Dispose();
        }
        finally
        {
            base.Dispose();
            _isDisposed = true;
        }
    }

    public HSettingDef Def { get; }

    /// <summary>
    /// The local value is published even when the device write is skipped.
    /// </summary>
    public override void OnNext(T value)
    {
        if (!_isReadOnly)
            InternalWriteValue(value);
        base.OnNext(value);
    }

    private void InternalWriteValue(T v)
    {
        if (!_isEnabled)
            return;

        InternalWriteValue(_typeConverter.ToHalconType(v));
    }

    private void InternalWriteValue(HTuple v)
    {
        _openScope.AcqHandle.SetParam(Def.Key, v);
    }
    
    /// <summary>
    /// Any failure during the device read or the conversion is swallowed, and default is returned.
    /// </summary>
    public T InternalReadValue()
    {
        try
        {
            HOperatorSet.GetFramegrabberParam(_openScope.AcqHandle, Def.Key, out var result);
            return _typeConverter.FromHalconType(result);
        }
        catch (Exception)
        {
            return default;
        }
    }

    /// <summary>
    /// Without the Read flag, this returns default and publishes nothing.
    /// </summary>
    public T Invalidate()
    {
        if ((_access.Value & HSettingAccess.Read) == 0)
            return default;

        var value = InternalReadValue();
        base.OnNext(value);
        return value;
    }
}
