/*
 * Holds a setting definition together with an untyped value, a DoOverride flag and a lock. The
 * value is a locked property bound to the lock flag, so Lock makes writes throw until Unlock.
 * Create uses reflection to pick the HSettingOpen<T> that matches the definition's Type. The
 * extensions return a setting's value only when DoOverride is set, and otherwise fall back to null
 * or a caller default.
 */
using System.Text.Json.Serialization;
using MelraLin.Utils.Rx;

namespace MelraLin.Video.Halcon.Settings;

public class HSettingOpenBase : IDisposable
{
    protected readonly ObservablePropertyLocked<object?> _value;
    private bool _isDisposed;

    public HSettingOpenBase(HSettingDef def, object? value)
        : this(def)
    {
        _value.Value = value;
    }

    /// <summary>
    /// Field initializers run before the constructor body, so the lock already exists when _value
    /// is bound to it below.
    /// </summary>
    protected readonly ObservableProperty<bool> _isLocked = new ObservableProperty<bool>(false);
    public HSettingOpenBase(HSettingDef def)
    {
        Def = def;
        DoOverride = new ObservableProperty<bool>(false);
        _value = new ObservablePropertyLocked<object?>(default, _isLocked);
    }

    protected IObservableProperty<bool> IsLocked => _isLocked;

    public HSettingDef Def { get; private set; }
    public ObservableProperty<bool> DoOverride { get; private set; }

    public ObservableProperty<object?> Value => _value;

    public static HSettingOpenBase Create(HSettingDef settingDef)
    {
        // A definition without Type cannot be mapped to a generic setting, so it is rejected.
        var type = settingDef.Type ?? throw new ArgumentException("settingDef.Type is null");

        return (HSettingOpenBase)Activator.CreateInstance(typeof(HSettingOpen<>).MakeGenericType(type), settingDef)!;
    }

    public void Lock() => _isLocked.OnNext(true);

    public void Unlock() => _isLocked.OnNext(false);

    public virtual void Dispose()
    {
        if (_isDisposed) return;
        try
        {
            _value.Dispose();
            DoOverride.Dispose();
            _isLocked.Dispose();
        }
        finally
        {
            _isDisposed = true;
        }
    }
}

public static class HSettingOpenExtensions
{
    /// <summary>
    /// Matching uses definition equality, which compares only Key. A match of another generic type
    /// makes the cast throw InvalidCastException.
    /// </summary>
    public static HSettingOpen<T>? GetSettingForDef<T>(this IEnumerable<HSettingOpenBase>? settings, HSettingDef<T> def)
        => (HSettingOpen<T>?)settings?.FirstOrDefault(v => v.Def.Equals(def));
    
    public static T? ValueOrNull<T>(this HSettingOpen<T>? setting)
        where T : struct => setting == null || !setting.DoOverride.Value ? null : setting.Value.Value!;

    public static object? ValueOrNull(this HSettingOpenBase? setting)
        => setting == null || !setting.DoOverride.Value ? null : setting.Value.Value;
    
    public static T ValueOrDefault<T>(this HSettingOpen<T>? setting, T @default)
        => setting == null || !setting.DoOverride.Value ? @default : setting.Value.Value!;
    
    /// <summary>
    /// Unlike the generic overload, a stored null also falls back to the default.
    /// </summary>
    public static object? ValueOrDefault(this HSettingOpenBase? setting, object? @default) 
        => setting == null || (setting.Value.Value == null) || !setting.DoOverride.Value ? @default : setting.Value.Value!;
}
