using System;
using System.Collections.Generic;

namespace TelnoRen.Utilities;

/// <summary>
/// A no-op / compatibility stopwatch scope that measures nothing.
/// </summary>
public sealed class StopwatchScope : IDisposable
{
    private readonly Func<StopwatchScope, string> _formatFunc;
    private readonly int _indentLevel;
    /// <summary>
    /// Children are collected by Create so Print can walk them, though nothing is output from them.
    /// </summary>
    private readonly List<StopwatchScope> _children = [];
    private readonly StopwatchScope? _parent;

    /// <summary>
    /// Initializes a new instance of the <see cref="StopwatchScope" /> class.
    /// </summary>
    /// <param name="name">The name.</param>
    /// <param name="formatFunc">The format function.</param>
    public StopwatchScope(string name, Func<StopwatchScope, string>? formatFunc = null)
    {
        // The default format uses this scope's Name and the elapsed time, which is always zero
        // here, e.g. "load: 0ms".
        _formatFunc = formatFunc ?? (s => $"{Name}: {s.Elapsed.TotalMilliseconds}ms");
        Name = name;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="StopwatchScope" /> class.
    /// </summary>
    /// <param name="parent">The parent.</param>
    /// <param name="indentLevel">The indent level.</param>
    /// <param name="name">The name.</param>
    /// <param name="formatFunc">The format function.</param>
    public StopwatchScope(StopwatchScope parent,
        int indentLevel,
        string name,
        Func<StopwatchScope, string>? formatFunc = null
    ) : this(name, null)
    {
        // The chained constructor already set a default format; it is set again here so a supplied
        // formatFunc replaces it.
        _parent = parent;
        _indentLevel = indentLevel;
        _formatFunc = formatFunc ?? (s => $"{Name}: {s.Elapsed.TotalMilliseconds}ms");
    }


    /// <summary>
    /// Gets the elapsed.
    /// </summary>
    /// <value>The elapsed.</value>
    public TimeSpan Elapsed => TimeSpan.Zero;


    /// <summary>
    /// Gets the name.
    /// </summary>
    /// <value>The name.</value>
    public string Name { get; private set; }


    /// <summary>
    /// Creates the specified name.
    /// </summary>
    /// <param name="name">The name.</param>
    /// <returns>StopwatchScope.</returns>
    public StopwatchScope Create(string name)
    {
        // A child is one indent level deeper than its creator, e.g. a root at 0 creates children
        // at 1.
        var result = new StopwatchScope(this, _indentLevel + 1, name);
        _children.Add(result);
        return result;
    }

    /// <inheritdoc />
    public void Dispose()
    {
        
    }

    /// <summary>
    /// Prints this instance.
    /// </summary>
    public void Print()
    {
        // The loop visits each child but does nothing with it, so Print produces no output.
        foreach (var child in _children)
        {
        }
    }

    /// <summary>
    /// Defines the text that is output when StopwatchScope is formatted to a string.
    /// </summary>
    public override string ToString() => _formatFunc(this);
}
