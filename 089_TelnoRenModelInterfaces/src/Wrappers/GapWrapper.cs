/*
 * Holds a gap length in one of three states: a value, loaded but unsupported, or not loaded. The
 * last two hold a default length, so check HasValue first.
 */
using UnitsNet;

namespace TelnoRen.Model.Interfaces.Wrappers;

public sealed class GapWrapper
{
    private GapWrapper(Length value, bool hasValue, bool isLoaded)
    {
        Value = value;
        HasValue = hasValue;
        IsLoaded = isLoaded;
    }

    public bool HasValue { get; private set; }
    public bool IsLoaded { get; private set; }
    public Length Value { get; private set; }
    public static GapWrapper WithValue(Length value) => new(value, true, true);
    public static GapWrapper Unsupported() => new(new Length(), false, true);
    public static GapWrapper Unloaded() => new(new Length(), false, false);
}
