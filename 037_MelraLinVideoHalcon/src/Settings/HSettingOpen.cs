/*
 * Gives a setting a typed Value of T that is kept in step with the base's untyped value in both
 * directions. Each constructor subscribes the typed property to the untyped value and the untyped
 * value to the typed property. Both share the base lock, so a write on either side throws while
 * locked.
 */
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Runtime.CompilerServices;
using System.Text.Json.Serialization;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Rx;
using TelnoRen.Utilities;

namespace MelraLin.Video.Halcon.Settings;

public sealed class HSettingOpen<T> : HSettingOpenBase
{
    private readonly DisposableGroup _subscriptions = new DisposableGroup();
    private bool _isDisposed;

    public HSettingOpen(HSettingDef<T> def, T value)
        : base(def, value)
    {
        Value = new ObservablePropertyLocked<T>(default!, _isLocked);

        _subscriptions.Add(_value.Cast<T>().Subscribe(v =>
        {
            Value.Value = v;
        }));

        _subscriptions.Add(Value.Subscribe(v =>
        {
            _value.OnNext(v);
        }));
    }

    public HSettingOpen(HSettingDef<T> def)
        : base(def)
    {
        Value = new ObservablePropertyLocked<T>(default!, _isLocked);

        _subscriptions.Add(_value.Subscribe(v =>
        {
            // A null untyped value becomes default(T). A stored object that is not a T makes the
            // cast throw.
            Value.Value = v != null ? (T)v : default!;
        }));

        _subscriptions.Add(Value.Subscribe(v =>
        {
            _value.OnNext(v);
        }));
    }
    
    public HSettingOpen(HSettingDef def)
        : base(def)
    {
        var defType = typeof(T);
        var valueType = def.Type!;

        // Only a definition whose Type is exactly T is accepted; otherwise ArgumentException
        // carries both types.
        if (defType != valueType)
        {
            throw new ArgumentException("Setting def type is not same as generic type")
                .AddData(defType, "genericType")
                .AddData(valueType, "settingDefType");
        }

        // Like the other constructors, this Value follows the setting's lock.
        Value = new ObservablePropertyLocked<T>(default!, _isLocked);

        _subscriptions.Add(_value.Subscribe(v => { Value.Value = v != null ? (T)v : default!; }));

        _subscriptions.Add(Value.Subscribe(v => { _value.OnNext(v); }));
    }

    public ObservableProperty<T> Value { get; }

    public override void Dispose()
    {
        if (_isDisposed) return;
        try
        {
            // Subscriptions are dropped first, so no sync callback runs against a property being
            // disposed.
            _subscriptions.Dispose();
            Value.Dispose();
        }
        finally
        {
            base.Dispose();
            _isDisposed = true;
        }
    }
}
