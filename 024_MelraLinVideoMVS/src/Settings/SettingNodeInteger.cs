/*
 * Presents one integer camera feature as a GenICam integer node over the MyCamera extended integer
 * get and set calls, all addressed by the template's Name. The last MVCC_INTVALUE_EX read is
 * cached and serves Value, Min and Max. It also serves Increment when no constant increment is
 * known. The constructor subscribes to invalidation of the value, lock, bound and increment nodes
 * and then reads once. Writing Value sends it to the camera and invalidates the value node so that
 * subscribers re-read. Subscriptions are held in a disposable group that is released on Dispose.
 */
using System;
using MelraLin.Video.GenICam;

namespace MelraLin.Video.MVS.Settings;

public sealed class SettingNodeInteger : SettingNodeBase, MelraLin.Video.GenICam.IGenICamNodeInteger, MelraLin.Video.GenICam.IGenICamValueNode, MelraLin.Video.GenICam.IGenICamNode, System.IDisposable
{
	private readonly MvCamCtrl.NET.MyCamera _camera;

	private readonly TelnoRen.Utilities.DisposableGroup _cds = new TelnoRen.Utilities.DisposableGroup(System.Array.Empty<System.IDisposable>());

	private readonly MelraLin.Video.GenICam.GenApi.IGenApiTypeInvalidationCache _invalidationCache;

	private readonly MelraLin.Video.GenICam.GenApi.INodeAttributeTemplate? _pValue;

	private readonly MelraLin.Video.GenICam.GenApi.IIntegerType _nodeTemplate;

	private bool _isDisposed;

	private MvCamCtrl.NET.MyCamera.MVCC_INTVALUE_EX _pstValue;

	private readonly System.Func<int> _readValue;

	private readonly System.Nullable<long> _increment;

	/// <summary>
	/// A parsed constant increment takes precedence; otherwise the camera-reported nInc is
	/// returned, so the result is never null.
	/// </summary>
	public System.Nullable<long> Increment
	{
		get
		{
			System.Nullable<long> increment = _increment;
			return new System.Nullable<long>(increment.HasValue ? increment.GetValueOrDefault() : _pstValue.nInc);
		}
	}

	public bool IsImplemented => true;

	public long Max => _pstValue.nMax;

	public long Min => _pstValue.nMin;

	public long Value
	{
		get
		{
			return _pstValue.nCurValue;
		}
		set
		{
			VideoExceptionMVS.ThrowIfError(_camera.MV_CC_SetIntValueEx_NET(((MelraLin.Video.GenICam.GenApi.INodeAttributeTemplate)_nodeTemplate).Name, value), "MV_CC_SetIntValueEx_NET");
			_invalidationCache.Invalidate(_pValue);
		}
	}

	public SettingNodeInteger(MvCamCtrl.NET.MyCamera camera, MelraLin.Video.GenICam.GenApi.IIntegerType nodeTemplate, MelraLin.Video.GenICam.GenApi.IGenApiDescription genApiDescription, MelraLin.Video.GenICam.GenApi.IGenApiTypeInvalidationCache invalidationCache)
		: base(camera, nodeTemplate)
	{
		_camera = camera ?? throw new System.ArgumentNullException("camera");
		_nodeTemplate = nodeTemplate ?? throw new System.ArgumentNullException("nodeTemplate");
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
				// Unlike the value and bound handlers, a lock change refreshes the access mode and
				// notifies without re-reading the cached values.
				UpdateAccessMode();
				FireUpdated(n);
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
		if (_nodeTemplate.PInc != null)
		{
			MelraLin.Video.GenICam.GenApi.INodeAttributeTemplate n2 = genApiDescription.Get(_nodeTemplate.PInc);
			_cds.Add(invalidationCache.RegisterForInvalidationNotification(n2, delegate(MelraLin.Video.GenICam.GenApi.INodeAttributeTemplate n)
			{
				ReadValuesAndFireUpdated(n);
			}));
		}
		else if (_nodeTemplate.Inc != null)
		{
			// long.TryParse uses integer style, so "4" yields 4. A hex text such as "0x10" fails
			// and leaves null, which makes Increment fall back to nInc.
			_increment = long.TryParse(_nodeTemplate.Inc, out var result) ? new System.Nullable<long>(result) : default(System.Nullable<long>);
		}
		// Without this first read, Min, Max, Value and the fallback increment would all be zero.
		ReadValues();
	}

	private void ReadValuesAndFireUpdated(MelraLin.Video.GenICam.GenApi.INodeAttributeTemplate n)
	{
		ReadValues();
		FireUpdated(n);
	}

	private void ReadValues()
	{
		ReadValueIfAccessible(_readValue, "MV_CC_GetIntValueEx_NET");
	}

	private int ReadValueFromCamera()
	{
		return _camera.MV_CC_GetIntValueEx_NET(((MelraLin.Video.GenICam.GenApi.INodeAttributeTemplate)_nodeTemplate).Name, ref _pstValue);
	}

	public override void Dispose()
	{
		if (!_isDisposed)
		{
			// The finally disposes the base and sets the flag even if releasing a subscription
			// throws. Later calls then do nothing.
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
