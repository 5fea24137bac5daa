/*
 * Presents one floating-point camera feature as a GenICam float node backed by the MyCamera float
 * get and set calls. The latest MVCC_FLOATVALUE is cached, and Value, Min and Max read that cache
 * instead of the device. The cache is refreshed at construction and whenever the invalidation
 * cache reports a change to a node this feature depends on: its value, lock, bounds or increment.
 * Writing Value goes to the camera and then invalidates the value node, which triggers the same
 * re-read-and-notify path. Each subscription is kept in a disposable group that is released on
 * Dispose.
 */
using MelraLin.Video.GenICam;

namespace MelraLin.Video.MVS.Settings;

public sealed class SettingNodeFloat : SettingNodeBase, MelraLin.Video.GenICam.IGenICamNodeFloat, MelraLin.Video.GenICam.IGenICamValueNode, MelraLin.Video.GenICam.IGenICamNode, System.IDisposable
{
	private readonly MvCamCtrl.NET.MyCamera _camera;

	private readonly TelnoRen.Utilities.DisposableGroup _cds = new(System.Array.Empty<System.IDisposable>());

	private readonly MelraLin.Video.GenICam.GenApi.IFloatType _nodeTemplate;

	private readonly MelraLin.Video.GenICam.GenApi.IGenApiTypeInvalidationCache _invalidationCache;

	private readonly string _nodeName;

	private readonly MelraLin.Video.GenICam.GenApi.INodeAttributeTemplate? _pValue;

	/// <summary>
	/// Bound once so that each read reuses one delegate instead of allocating a new one from the
	/// method group.
	/// </summary>
	private readonly System.Func<int> _readValue;

	private bool _isDisposed;

	private MvCamCtrl.NET.MyCamera.MVCC_FLOATVALUE _pstValue;

	/// <summary>
	/// Set only from a constant increment. When the increment comes from another node, this stays
	/// null.
	/// </summary>
	public System.Nullable<double> Increment { get; }

	public bool IsImplemented => true;

	public double Max => _pstValue.fMax;

	public double Min => _pstValue.fMin;

	public string Unit => _nodeTemplate.Unit;

	public double Value
	{
		get
		{
			return _pstValue.fCurValue;
		}
		set
		{
			// The double is narrowed to float, so 0.1 is sent as about 0.100000001. The write uses
			// _nodeName, while reads use the template's Name.
			VideoExceptionMVS.ThrowIfError(_camera.MV_CC_SetFloatValue_NET(_nodeName, (float)value), "MV_CC_SetFloatValue_NET");
			_invalidationCache.Invalidate(_pValue);
		}
	}

	public SettingNodeFloat(MvCamCtrl.NET.MyCamera camera, string nodeName, MelraLin.Video.GenICam.GenApi.IFloatType floatType, MelraLin.Video.GenICam.GenApi.IGenApiDescription genApiDescription, MelraLin.Video.GenICam.GenApi.IGenApiTypeInvalidationCache invalidationCache)
		: base(camera, floatType)
	{
		_camera = camera ?? throw new System.ArgumentNullException("camera");
		_nodeName = nodeName ?? throw new System.ArgumentNullException("nodeName");
		_nodeTemplate = floatType ?? throw new System.ArgumentNullException("floatType");
		_invalidationCache = invalidationCache ?? throw new System.ArgumentNullException("invalidationCache");
		_readValue = ReadValueFromCamera;
		if (_nodeTemplate.PValue != null)
		{
			_pValue = genApiDescription.Get(_nodeTemplate.PValue);
			_cds.Add(invalidationCache.RegisterForInvalidationNotification(_pValue, ReadValuesAndFireUpdated));
		}
		if (_nodeTemplate.PIsLocked != null)
		{
			_cds.Add(invalidationCache.RegisterForInvalidationNotification(genApiDescription.Get(_nodeTemplate.PIsLocked), delegate(MelraLin.Video.GenICam.GenApi.INodeAttributeTemplate n)
			{
				// Access mode is refreshed before the re-read, so the read follows the new lock
				// state.
				UpdateAccessMode();
				ReadValuesAndFireUpdated(n);
			}));
		}
		if (_nodeTemplate.PMax != null)
		{
			_cds.Add(invalidationCache.RegisterForInvalidationNotification(genApiDescription.Get(_nodeTemplate.PMax), ReadValuesAndFireUpdated));
		}
		if (_nodeTemplate.PMin != null)
		{
			_cds.Add(invalidationCache.RegisterForInvalidationNotification(genApiDescription.Get(_nodeTemplate.PMin), ReadValuesAndFireUpdated));
		}
		if (_nodeTemplate is MelraLin.Video.GenICam.GenApi2.FloatType floatType2)
		{
			if (floatType2.PInc != null)
			{
				MelraLin.Video.GenICam.GenApi.INodeAttributeTemplate n2 = genApiDescription.Get(floatType2.PInc);
				_cds.Add(invalidationCache.RegisterForInvalidationNotification(n2, delegate(MelraLin.Video.GenICam.GenApi.INodeAttributeTemplate n)
				{
					ReadValuesAndFireUpdated(n);
				}));
			}
			else if (floatType2.IncSpecified)
			{
				Increment = (double)floatType2.Inc;
			}
		}
		// Fills the cache so that Min, Max and Value do not return the zeroed defaults of the
		// struct.
		ReadValues();
	}

	private void ReadValuesAndFireUpdated(MelraLin.Video.GenICam.GenApi.INodeAttributeTemplate n)
	{
		ReadValues();
		FireUpdated(n);
	}

	private void ReadValues()
	{
		ReadValueIfAccessible(_readValue, "MV_CC_GetFloatValue_NET");
	}

	private int ReadValueFromCamera()
	{
		return _camera.MV_CC_GetFloatValue_NET(((MelraLin.Video.GenICam.GenApi.INodeAttributeTemplate)_nodeTemplate).Name, ref _pstValue);
	}

	public override void Dispose()
	{
		if (!_isDisposed)
		{
			// The finally still disposes the base and sets the flag if releasing a subscription
			// throws. The flag makes later calls do nothing.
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
	}
}
