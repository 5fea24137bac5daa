using System.Reflection;

namespace MotionCatalyst.Tests.TelnoRenViewModel;

/// <summary>
/// Test double of an interface whose real implementation needs Windows, a device or a service the tests do not run:
/// a property returns what was set (or the value given at creation), an event keeps its handlers so the test can raise it,
/// and every other call is recorded and returns the value given for its name (a Func over the arguments is invoked) or a default.
/// </summary>
public class Fake : DispatchProxy
{
    private readonly Dictionary<string, object?> _values = new();
    private readonly Dictionary<string, Delegate?> _events = new();

    public List<(string Name, object?[] Args)> Calls { get; } = new();

    public static T Of<T>(params (string Name, object? Value)[] values) where T : class
    {
        var proxy = Create<T, Fake>();
        foreach (var (name, value) in values) ((Fake)(object)proxy)._values[name] = value;
        return proxy;
    }

    public static Fake Of(object proxy) => (Fake)proxy;

    public void Raise(string eventName, params object?[] args) => _events.GetValueOrDefault(eventName)?.DynamicInvoke(args);

    protected override object? Invoke(MethodInfo? method, object?[]? args)
    {
        var name = method!.Name;
        args ??= [];
        if (method.IsSpecialName && name.StartsWith("add_")) { _events[name[4..]] = Delegate.Combine(_events.GetValueOrDefault(name[4..]), (Delegate?)args[0]); return null; }
        if (method.IsSpecialName && name.StartsWith("remove_")) { _events[name[7..]] = Delegate.Remove(_events.GetValueOrDefault(name[7..]), (Delegate?)args[0]); return null; }
        if (method.IsSpecialName && name.StartsWith("set_") && args.Length == 1) { _values[name[4..]] = args[0]; return null; }
        if (method.IsSpecialName && name.StartsWith("get_") && args.Length == 0) name = name[4..];
        else Calls.Add((name, args));
        if (_values.TryGetValue(name, out var value))
            return value is Func<object?[], object?> answer && !typeof(Delegate).IsAssignableFrom(method.ReturnType) ? answer(args) : value;
        if (method.ReturnType == typeof(Task)) return Task.CompletedTask;
        return method.ReturnType.IsValueType && method.ReturnType != typeof(void) ? Activator.CreateInstance(method.ReturnType) : null;
    }
}
