/*
 * Wraps Spinnaker GenApi nodes as typed GenICam nodes. Create picks a wrapper from the node's
 * interface (bool, float, integer, enum or string) and throws for any other node type. Every
 * wrapper derives from SettingsNodeBase. That base passes through the node's metadata and
 * re-raises the SDK's Updated notification as its own Updated event, with the wrapper as sender.
 * Value reads and writes go straight to the underlying node, so no value is cached. An enum
 * wrapper builds one entry wrapper per entry, and each entry wrapper subscribes to its own entry.
 */
using SpinnakerNET.GenApi;
using MelraLin.Video.GenICam;
using System.Diagnostics;

namespace MelraLin.Video.Spinnaker.Settings;

#region Base

[DebuggerDisplay("{Name}")]
internal class SettingsNodeBase : IGenICamNode, IDisposable
{
	private readonly INode _node;
	private bool _isDisposed;

	internal SettingsNodeBase(INode node)
	{
		_node = node;
		// The node's event references this wrapper from here on, until Dispose removes the
		// handler.
		_node.Updated += HandleUpdated;
	}

	public event Action<IGenICamNode>? Updated;
	public string Description => _node.Description;
	public string DisplayName => _node.DisplayName;
	public bool IsImplemented => _node.IsImplemented;
	public bool IsReadable => _node.IsReadable;
	public bool IsWritable => _node.IsWritable;
	public string Name => _node.Name;

	public static IGenICamNode Create(INode setting)
	{
		// The first matching pattern wins, so a node implementing several of these interfaces gets
		// the earliest wrapper listed; for example, an IEnum node yields SettingsNodeEnum.
		return setting switch
		{
			IBool b => new SettingsNodeBool(b),
			IFloat f => new SettingsNodeFloat(f),
			IInteger i => new SettingsNodeInteger(i),
			IEnum e => new SettingsNodeEnum(e),
			IString s => new SettingsNodeString(s),
			_ => throw new ArgumentOutOfRangeException(nameof(setting))
		};
	}

	public void Dispose()
	{
		// Repeated calls do nothing.
		if (_isDisposed) return;
		try
		{
			_node.Updated -= HandleUpdated;
		}
		finally
		{
			// Set in finally, so later Dispose calls do not retry even if removing the handler
			// threw.
			_isDisposed = true;
		}
	}

	private void HandleUpdated(INode node)
	{
		// Passes this wrapper rather than the raw node, so listeners only ever see the GenICam
		// abstraction.
		Updated?.Invoke(this);
	}
}

#endregion Base

#region IGenICamNodeBool

internal sealed class SettingsNodeBool : SettingsNodeBase, IGenICamNodeBool
{
	private readonly IBool _b;

	public SettingsNodeBool(IBool b) : base(b)
	{
		_b = b;
	}

	public bool Value { get => _b.Value; set => _b.Value = value; }
}

#endregion IGenICamNodeBool

#region IGenICamNodeEnum

internal sealed class SettingsNodeEnum : SettingsNodeBase, IGenICamNodeEnum
{
	private readonly IGenICamNodeEnumEntry[] _entries;
	private readonly Dictionary<EnumEntry, IGenICamNodeEnumEntry> _entriesDict;
	private readonly IEnum _node;

	public SettingsNodeEnum(IEnum node) : base(node)
	{
		_node = node;
		// Keys are EnumEntry instances, and each gets exactly one wrapper, built once, so Value
		// returns the same wrapper object every time for a given entry.
		_entriesDict = _node.Entries.ToDictionary(k => k, v => (IGenICamNodeEnumEntry)new SettingNodeEnumEntry(v));
		_entries = _entriesDict.Values.ToArray();
	}

	public IGenICamNodeEnumEntry[] Entries => _entries;

	public IGenICamNodeEnumEntry Value
	{
		get
		{
			// Linear search that matches the node's current integer value against each entry's
			// value; a value missing from the entries captured at construction throws.
			var entry = _entriesDict.Keys.FirstOrDefault(v => v.Value == _node.Value);
			if (entry == null)
				throw new InvalidOperationException($"Enum value {_node.Value} not found in available entries");

			return _entriesDict[entry];
		}
		// Writes only the entry's integer value; it is not checked against Entries.
		set => _node.Value = value.Value;
	}
}

#endregion IGenICamNodeEnum

#region IGenICamNodeEnumEntry

internal sealed class SettingNodeEnumEntry : SettingsNodeBase, IGenICamNodeEnumEntry
{
	private readonly EnumEntry _enumEntry;

	public SettingNodeEnumEntry(EnumEntry enumEntry) : base(enumEntry)
	{
		_enumEntry = enumEntry;
	}

	public long Value => _enumEntry.Value;
}

#endregion IGenICamNodeEnumEntry

#region IGenICamNodeFloat

internal sealed class SettingsNodeFloat : SettingsNodeBase, IGenICamNodeFloat
{
	private readonly bool _hasIncrement;
	private readonly IFloat _node;

	public SettingsNodeFloat(IFloat node) : base(node)
	{
		_node = node;
		// Increment is exposed only when some child name ends in "_inc" (any case); otherwise
		// Increment returns null.
		_hasIncrement = _node.Children.Any(v => v.Name.EndsWith("_inc", StringComparison.InvariantCultureIgnoreCase));
	}

	public double? Increment => _hasIncrement ? _node.Increment : null;
	public double Max => _node.Max;
	public double Min => _node.Min;
	public string Unit => _node.Unit;
	public double Value { get => _node.Value; set => _node.Value = value; }
}

#endregion IGenICamNodeFloat

#region IGenICamNodeInteger

internal sealed class SettingsNodeInteger : SettingsNodeBase, IGenICamNodeInteger
{
	private readonly bool _hasIncrement;
	private readonly IInteger _node;

	public SettingsNodeInteger(IInteger node) : base(node)
	{
		_node = node;
		// Integer nodes also accept the "Inc_Int" suffix, and a null Children collection counts as
		// having no increment.
		_hasIncrement = _node.Children?.Any(v => v.Name.EndsWith("_inc", StringComparison.InvariantCultureIgnoreCase) || v.Name.EndsWith("Inc_Int", StringComparison.InvariantCultureIgnoreCase)) ?? false;
	}

	public long? Increment => _hasIncrement ? _node.Increment : null;
	public long Max => _node.Max;
	public long Min => _node.Min;
	public long Value { get => _node.Value; set => _node.Value = value; }
}

#endregion IGenICamNodeInteger

#region IGenICamNodeString

internal sealed class SettingsNodeString : SettingsNodeBase, IGenICamNodeString
{
	private readonly IString _node;

	public SettingsNodeString(IString node) : base(node)
	{
		_node = node;
	}

	public string Value { get => _node.Value; set => _node.Value = value; }
}

#endregion IGenICamNodeString
