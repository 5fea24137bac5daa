/*
 * Wraps one frame-grabber parameter, addressed by Def.Key on the open scope's AcqHandle, and
 * exposes its metadata as lazily read observable properties. Metadata comes from companion
 * parameters named key plus a suffix such as "_access" or "_range", and an override in Def takes
 * priority where one exists. Access feeds CanRead, and Access combined with the lock state feeds
 * CanWrite, so Lock, Unlock and Invalidate reach subscribers through these streams. The static
 * Create overloads pick a concrete subclass from Def.Type and can apply overrides from a
 * serialized setting first.
 */
using System;
using HalconDotNet;
using MelraLin.Utils.Rx;
using MelraLin.Video.Halcon.Devices;
using MelraLin.Video.Halcon.Extensions;
using static System.Reactive.Linq.Observable;

namespace MelraLin.Video.Halcon.Settings;

public class HSetting : IDisposable
{
    private readonly ObservablePropertyLazy<HSettingAccess> _access;
    private readonly SubscribeObservableProperty<bool> _canRead;
    private readonly SubscribeObservableProperty<bool> _canWrite;
    private readonly ObservablePropertyLazy<HTuple> _category;

    private readonly ObservablePropertyLazy<HTuple> _description;

    private readonly ObservablePropertyLazy<HTuple> _displayname;
    protected readonly ObservableProperty<bool> _isEnabled;

    protected readonly ObservableProperty<bool> _isLocked = new(false);

    private readonly ObservablePropertyLazy<HTuple> _longDescription;
    protected readonly HOpenScopeBase _openScope;
    protected readonly ObservablePropertyLazy<HTuple> _range;
    protected readonly ObservablePropertyLazy<HTuple> _values;

    private readonly ObservablePropertyLazy<HSettingVisibility> _visibility;
    private bool _isDisposed;

    public HSetting(HOpenScopeBase openScope, HSettingDef settingDef, bool isEnabled)
    {
        _isEnabled = new ObservableProperty<bool>(isEnabled);
        _openScope = openScope ?? throw new ArgumentNullException(nameof(openScope));
        Def = settingDef ?? throw new ArgumentNullException(nameof(settingDef));

        // The override function passed here runs right away, inside ParseAsEnumLazy, and not
        // lazily. When it reports known, the device's "_access" parameter is never read. For
        // example, CanSet true with GetKind Dynamic gives Write|Read. CanSet false with GetKind
        // null leaves known false, so the device value is parsed instead, and Unknown is used if
        // parsing fails.
        var accessFunc = this.ParseAsEnumLazy<HSettingAccess>(() => TryGetParam(Def.Key + "_access"),
            () => HSettingAccess.Unknown, () =>
            {
                var a = HSettingAccess.None;
                var known = false;
                if (Def.CanSet is true)
                {
                    a |= HSettingAccess.Write;
                    known = true;
                }

                switch (Def.GetKind)
                {
                    case null:
                        break;
                    case GetKindEnum.No:
                        known = true;
                        break;
                    case GetKindEnum.Status or GetKindEnum.Dynamic:
                        a |= HSettingAccess.Read;
                        known = true;
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }

                return Tuple.Create(known, a);
            });

        _access = new ObservablePropertyLazy<HSettingAccess>(accessFunc);

        _description = new ObservablePropertyLazy<HTuple>(GetDescription);
        _displayname = new ObservablePropertyLazy<HTuple>(GetDisplayName);
        _longDescription = new ObservablePropertyLazy<HTuple>(GetLongDescription);
        _category = new ObservablePropertyLazy<HTuple>(GetCategory);

        _visibility = new ObservablePropertyLazy<HSettingVisibility>(
            this.ParseAsEnumLazy<HSettingVisibility>(GetVisibility, () => HSettingVisibility.Unknown));

        _range = new ObservablePropertyLazy<HTuple>(() => TryGetParam(Def.Key + "_range"));

        _values = new ObservablePropertyLazy<HTuple>(() => TryGetParam(Def.Key + "_values"));

        // A CanSet of false keeps CanWrite false whatever the lock or access state. For example,
        // CanSet null, unlocked and access Read only gives false, because the Write flag is
        // missing.
        var canSetOverride = Def.CanSet ?? true;
        _canWrite = new SubscribeObservableProperty<bool>(canSetOverride,
            _isLocked.CombineLatest(_access, (locked, access) => canSetOverride && !locked &&
                                                                 access.HasFlag(HSettingAccess.Write)));

        // Until access resolves, only GetKind No starts CanRead as false, so a null GetKind starts
        // it as true.
        var initialCanRead = Def.GetKind != GetKindEnum.No;
        _canRead = new SubscribeObservableProperty<bool>(initialCanRead,
            _access.Select(v => v.HasFlag(HSettingAccess.Read)));

        // Only these settings respond to Invalidate without force and to InvalidateAccess, so a
        // Status setting keeps its first access, range and values.
        IsDynamic = Def.GetKind is null or GetKindEnum.Dynamic;
    }

    protected bool IsDynamic { get; }

    public IObservableProperty<bool> IsLocked => _isLocked;

    public IObservableProperty<HSettingVisibility> Visibility => _visibility;
    public IObservableProperty<HSettingAccess> Access => _access;

    public HSettingDef Def { get; private set; }

    public string Description => _description.Value ?? string.Empty;

    public string Category => _category.Value ?? string.Empty;

    public string Displayname => _displayname.Value ?? string.Empty;

    public string LongDescription => _longDescription.Value ?? string.Empty;

    /// <summary>
    /// Reads and writes the device directly, without a type converter, the lock, or the enabled
    /// flag.
    /// </summary>
    public virtual HTuple RawValue
    {
        get => _openScope.AcqHandle.GetParam(Def.Key);
        set => _openScope.AcqHandle.SetParam(Def.Key, value);
    }

    public ObservableProperty<bool> IsEnabled => _isEnabled;
    public IObservableProperty<bool> CanRead => _canRead;
    public IObservableProperty<bool> CanWrite => _canWrite;

    /// <summary>
    /// GetVisibility and the four getters below share one pattern: use the Def override when it is
    /// set, otherwise query the suffixed companion parameter. Callers treat a null result as
    /// absent. Because these properties are never invalidated, they stay cached after the first
    /// read.
    /// </summary>
    private HTuple? GetVisibility()
    {
        if (Def.OverrideVisibility != null)
            return Def.OverrideVisibility;

        return TryGetParam(Def.Key + "_visibility");
    }

    private HTuple? GetCategory()
    {
        if (Def.OverrideCategory != null)
            return Def.OverrideCategory;

        return TryGetParam(Def.Key + "_category");
    }

    private HTuple? GetLongDescription()
    {
        if (Def.OverrideLongDescription != null)
            return Def.OverrideLongDescription;

        return TryGetParam(Def.Key + "_longdescription");
    }

    private HTuple? GetDisplayName()
    {
        if (Def.OverrideDisplayName != null)
            return Def.OverrideDisplayName;
            
        return TryGetParam(Def.Key + "_displayname");
    }

    private HTuple? GetDescription()
    {
        if (Def.OverrideDescription != null)
            return Def.OverrideDescription;

        return TryGetParam(Def.Key + "_description");
    }

    /// <summary>
    /// Description, display name, category and visibility are not refreshed here. Only access,
    /// range and values are.
    /// </summary>
    public virtual void Invalidate(bool force = false)
    {
        if (!force && !IsDynamic)
            return;

        _access.Invalidate(false);
        _range.Invalidate(false);
        _values.Invalidate(false);
    }

    /// <summary>
    /// The result is a factory for the lazy property. Parsing ignores case, and a null or
    /// unparsable tuple falls back to the fallback.
    /// </summary>
    private Func<T> ParseAsEnumLazy<T>(Func<HTuple?> valueFunc, Func<T> fallback,
        Func<Tuple<bool, T>>? @override = null)
        where T : struct
    {
        if (@override != null)
        {
            var overrideVal = @override();
            if (overrideVal.Item1)
                return () => overrideVal.Item2;
        }

        return () =>
        {
            var v = valueFunc();
            if (v != null && Enum.TryParse((string)v, true, out T result))
                return result;

            return fallback();
        };
    }

    /// <summary>
    /// Pushing the new lock state flows through the CombineLatest above, so CanWrite updates at
    /// once.
    /// </summary>
    public void Lock()
    {
        _isLocked.OnNext(true);
    }

    public void Unlock()
    {
        _isLocked.OnNext(false);
    }

    /// <summary>
    /// When "_type" cannot be read, the definition is built with a null type name and then follows
    /// the Type-null path of the next overload.
    /// </summary>
    public static HSetting Create(HOpenScopeBase openScope, string paramName)
    {
        var typeResult = openScope.AcqHandle.TryGetParam(paramName + "_type");

        var settingDef = typeResult == null
            ? HSettingDef.CreateFromHalconType(null, paramName)
            : HSettingDef.CreateFromHalconType(typeResult.S, paramName);

        return Create(openScope, settingDef);
    }

    /// <summary>
    /// The concrete type is chosen by the element or value type: for example int[] becomes
    /// HSettingArray&lt;int&gt;, double becomes HSettingNumeric&lt;double&gt;, and a null Type
    /// gives a plain HSetting. The bool and Action branches do not pass isEnabled. The args arrays
    /// must match the constructor order of each generic type, because Activator selects the
    /// constructor from them; the null slot for HSetting&lt;T&gt; goes to its third parameter.
    /// </summary>
    public static HSetting Create(HOpenScopeBase openScope, HSettingDef settingDef, bool isEnabled = false)
    {
        if (settingDef.Type == null)
            return new HSetting(openScope, settingDef, isEnabled);

        Type genericType;
        object?[] args;

        if (settingDef.Type.IsArray)
        {
            var genericElementType = settingDef.Type.GetElementType();

            if (genericElementType == null)
                throw new ArgumentException("GetElementType returned null");

            genericType = typeof(HSettingArray<>).MakeGenericType(genericElementType);

            args = [openScope, settingDef, isEnabled];
        }
        else
        {
            var isNumeric = IsNumericType(settingDef.Type);
            if (isNumeric)
            {
                genericType = typeof(HSettingNumeric<>).MakeGenericType(settingDef.Type);
                args = [openScope, settingDef, isEnabled];
            }
            else if (settingDef.Type == typeof(bool))
            {
                return new HSettingBool(openScope, settingDef);
            }
            else if (settingDef.Type == typeof(Action))
            {
                return new HSettingAction(openScope, settingDef);
            }
            else
            {
                genericType = typeof(HSetting<>).MakeGenericType(settingDef.Type);
                args = [openScope, settingDef, null, isEnabled];
            }
        }

        return (HSetting)Activator.CreateInstance(genericType, args)!;
    }

    public static HSetting? Create(HOpenScopeBase openScope, SerializedDeviceSetting serializedSetting)
    {
        ArgumentNullException.ThrowIfNull(serializedSetting);

        var settingDef = HSettingDef.CreateFromSerialized(serializedSetting);
        if (settingDef != null)
            return Create(openScope, settingDef, serializedSetting.IsEnabled);

        return null;
    }

    /// <summary>
    /// The caller's settingDef is changed in place. Blank serialized fields leave any overrides
    /// already on the definition untouched.
    /// </summary>
    public static HSetting? Create(HOpenScopeBase openScope, SerializedDeviceSetting serializedSetting,
        HSettingDef settingDef)
    {
        ArgumentNullException.ThrowIfNull(serializedSetting);

        if (!string.IsNullOrWhiteSpace(serializedSetting.Category))
            settingDef.OverrideCategory = serializedSetting.Category;

        if (!string.IsNullOrWhiteSpace(serializedSetting.Visibility))
            settingDef.OverrideVisibility = serializedSetting.Visibility;

        if (!string.IsNullOrWhiteSpace(serializedSetting.DisplayName))
            settingDef.OverrideDisplayName = serializedSetting.DisplayName;

        if (!string.IsNullOrWhiteSpace(serializedSetting.LongDescription))
            settingDef.OverrideLongDescription = serializedSetting.LongDescription;

        if (!string.IsNullOrWhiteSpace(serializedSetting.Description))
            settingDef.OverrideDescription = serializedSetting.Description;

        return Create(openScope, settingDef, serializedSetting.IsEnabled);
    }

    /// <summary>
    /// Boolean and Char are not counted, so bool reaches its own branch in Create.
    /// </summary>
    private static bool IsNumericType(Type o)
    {
        switch (Type.GetTypeCode(o))
        {
            case TypeCode.Byte:
            case TypeCode.SByte:
            case TypeCode.UInt16:
            case TypeCode.UInt32:
            case TypeCode.UInt64:
            case TypeCode.Int16:
            case TypeCode.Int32:
            case TypeCode.Int64:
            case TypeCode.Decimal:
            case TypeCode.Double:
            case TypeCode.Single:
                return true;
            default:
                return false;
        }
    }

    public override string ToString()
    {
        return Def.ToString();
    }

    private HTuple TryGetParam(string format)
    {
        return _openScope.AcqHandle.TryGetParam(format);
    }

    public void InvalidateAccess(bool pollNewValue = false)
    {
        if (!IsDynamic)
            return;

        _access.Invalidate(pollNewValue);
    }

    /// <summary>
    /// If one Dispose throws, the members after it are skipped, and the flag is still set, so a
    /// second call does not retry them.
    /// </summary>
    public virtual void Dispose()
    {
        if (_isDisposed)
            return;

        try
        {
            _isEnabled.Dispose();
            _canRead.Dispose();
            _canWrite.Dispose();
            _access.Dispose();
            _category.Dispose();
            _description.Dispose();
            _displayname.Dispose();
            _longDescription.Dispose();
            _range.Dispose();
            _values.Dispose();
            _visibility.Dispose();
            _isLocked.Dispose();
        }
        finally
        {
            _isDisposed = true;
        }
    }
}
