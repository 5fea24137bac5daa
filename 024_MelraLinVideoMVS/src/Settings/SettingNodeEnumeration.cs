/*
 * Wraps an enumeration camera node. Entry templates are turned once into EnumEntry objects whose
 * string values are parsed to numbers, and the current numeric value is cached from the SDK and
 * refreshed on invalidation. Callers can set the value by number, by entry object or by entry
 * name; each path ends in the numeric setter, which writes to the camera and invalidates the value
 * node.
 */
using MelraLin.Utils.Extensions;
using MelraLin.Video.GenICam;
using MelraLin.Video.GenICam.GenApi;
using MotionCatalyst.Logging;
using MvCamCtrl.NET;
using TelnoRen.Utilities;
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;

namespace MelraLin.Video.MVS.Settings;

public sealed class SettingNodeEnumeration : SettingNodeBase, IGenICamNodeEnum
{
	readonly MyCamera _camera;
	private readonly IGenApiTypeInvalidationCache _invalidationCache;
	readonly IEnumerationType _nodeTemplate;
	private readonly INodeAttributeTemplate _pValue;
	bool _isDisposed;
	private readonly DisposableGroup _cds = new();
	private readonly IGenICamNodeEnumEntry[] _entries;
	MyCamera.MVCC_ENUMVALUE _pstValue;
	private readonly Func<int> _readValue;


	public SettingNodeEnumeration(MyCamera camera, IEnumerationType enumerationType, IGenApiDescription genApiDescription, IGenApiTypeInvalidationCache invalidationCache) : base(camera, enumerationType)
	{
		_camera = camera ?? throw new ArgumentNullException(nameof(camera));
		_nodeTemplate = enumerationType ?? throw new ArgumentNullException(nameof(enumerationType));
		_invalidationCache = invalidationCache ?? throw new ArgumentNullException(nameof(invalidationCache));

		_readValue = ReadValueFromCamera;

		// Built once; entry values that fail to parse become 0 in this array.
		_entries = _nodeTemplate.Entries.Select(v => new EnumEntry(v)).ToArray<IGenICamNodeEnumEntry>();

		if (_nodeTemplate.PValue is not null)
		{
			_pValue = genApiDescription.Get(_nodeTemplate.PValue);

			_cds.Add(invalidationCache.RegisterForInvalidationNotification(_nodeTemplate, ReadValuesAndFireUpdated));
			_cds.Add(invalidationCache.RegisterForInvalidationNotification(_pValue, ReadValuesAndFireUpdated));

		}

		ReadValues();

	}

	void ReadValuesAndFireUpdated(INodeAttributeTemplate n)
	{
		// The access mode is not refreshed first here; NodeValueRead refreshes it only when the
		// cached mode reports unreadable or the read returns the inaccessible-node code.
		ReadValues();
		FireUpdated(n);
	}



	public bool IsImplemented => true;

	/// <summary>
	/// Builds a new array of entry names on every call.
	/// </summary>
	public string[] Symbolics => _nodeTemplate.Entries.Select(v => v.Name).ToArray();
	public IGenICamNodeEnumEntry[] Entries => _entries;


	IGenICamNodeEnumEntry IGenICamNodeEnum.Value
	{
		// Throws InvalidOperationException when no parsed entry equals the cached value.
		get => _entries.First(v => v.Value == Value);
		set { var val = value.Value; Value = val; }
	}


	public long Value
	{
		get => _pstValue.nCurValue;
		set
		{

			var val = (UInt32)value;
			VideoExceptionMVS.ThrowIfError(_camera.MV_CC_SetEnumValue_NET(_nodeTemplate.Name, val), nameof(_camera.MV_CC_SetEnumValue_NET));

			//value can be affected by other values
			_invalidationCache.Invalidate(_pValue);

		}
	}


	private void ReadValues()
	{
		ReadValueIfAccessible(_readValue, nameof(_camera.MV_CC_GetEnumValue_NET));
	}

	private Int32 ReadValueFromCamera()
	{
		return _camera.MV_CC_GetEnumValue_NET(_nodeTemplate.Name, ref _pstValue);
	}


	public string ValueString
	{
		get
		{
			var currentValue = Value;
			// Entries are parsed again here rather than taken from _entries; an entry whose value
			// does not parse is skipped, and the getter returns null when nothing matches.
			var current = _nodeTemplate.Entries.FirstOrDefault(v => TryParseEntryValue(v, out var parsed) && currentValue == parsed);
			return current?.Name;
		}
		set
		{
			// Names are compared case-sensitively; an unknown or unparsable name only logs a
			// warning and leaves the camera untouched.
			var entry = _nodeTemplate.Entries.FirstOrDefault(v => v.Name == value);
			if (entry is null)
			{
				Log.Video.Warn($"Unknown enum value '{value}' for setting '{_nodeTemplate.Name}'. Valid values: {string.Join(", ", _nodeTemplate.Entries.Select(e => e.Name))}");
				return;
			}
			if (TryParseEntryValue(entry, out var parsed))
			{
				Value = parsed;
				return;
			}
			Log.Video.Warn($"Failed to parse enum value '{value}' for setting '{_nodeTemplate.Name}'");
		}
	}

	/// <summary>
	/// Accepts a 0x-prefixed hex string or a plain decimal one, so "0x1A" gives 26 and "12" gives
	/// 12. A null or malformed string returns false with a result of 0.
	/// </summary>
	static bool TryParseEntryValue(IEnumEntryType v, out long result)
	{
		var s = v.Value;
		if (s is not null && s.StartsWith("0x", StringComparison.OrdinalIgnoreCase)
		    && long.TryParse(s.AsSpan(2), NumberStyles.AllowHexSpecifier, null, out result))
		{
			return true;
		}
		if (long.TryParse(s, out result))
		{
			return true;
		}
		return false;
	}


	public override void Dispose()
	{
		if (_isDisposed) return;

		try
		{
			_cds.Dispose();
		}
		finally
		{
			base.Dispose();
			_isDisposed = true;
		}
	}

	[DebuggerDisplay("{Name}")]
	public sealed class EnumEntry : IGenICamNodeEnumEntry
	{
		readonly IEnumEntryType _nodeTemplate;
		readonly long _value;

		public EnumEntry(IEnumEntryType nodeTemplate)
		{
			_nodeTemplate = nodeTemplate;
			SettingNodeEnumeration.TryParseEntryValue(nodeTemplate, out _value);
		}

		public string Name => _nodeTemplate.Name;
		public string DisplayName => _nodeTemplate.DisplayName;
		public string Description => _nodeTemplate.Description;
		public long Value => _value;
	}

}
