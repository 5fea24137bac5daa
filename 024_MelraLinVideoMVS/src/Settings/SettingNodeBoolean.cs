/*
 * Wraps a boolean camera node: it keeps the last value read from the SDK, writes new values
 * straight to the camera, and re-reads when the invalidation cache reports that the node or its
 * value node changed. The constructor registers for those notifications only when the template has
 * a value node, then does a first read. If the camera cannot serve a read, the cached value
 * (initially false) stays unchanged.
 */
using System;
using MelraLin.Utils.Extensions;
using MelraLin.Video.GenICam;
using MelraLin.Video.GenICam.GenApi;
using MotionCatalyst.Logging;
using MvCamCtrl.NET;
using TelnoRen.Utilities;


namespace MelraLin.Video.MVS.Settings;

public sealed class SettingNodeBoolean : SettingNodeBase, IGenICamNodeBool
{
	private readonly MyCamera _camera;
	private readonly IGenApiTypeInvalidationCache _invalidationCache;
	private readonly INodeAttributeTemplate _pValue;
	private readonly IBooleanType _nodeTemplate;
	bool _isDisposed;
	private readonly DisposableGroup _cds = new();

	private bool _pstValue;
	private readonly Func<Int32> _readValue;

	public SettingNodeBoolean(MyCamera camera, IBooleanType nodeTemplate, IGenApiDescription genApiDescription, IGenApiTypeInvalidationCache invalidationCache)
		: base(camera, nodeTemplate)
	{
		ArgumentNullException.ThrowIfNull(invalidationCache);
		_camera = camera ?? throw new ArgumentNullException(nameof(camera));
		_nodeTemplate = nodeTemplate ?? throw new ArgumentNullException(nameof(nodeTemplate));
		_invalidationCache = invalidationCache ?? throw new ArgumentNullException(nameof(invalidationCache));

		// Cached once so each read reuses the same delegate instead of converting the method group
		// again.
		_readValue = ReadValueFromCamera;

		if (nodeTemplate.PValue is not null)
		{
			_pValue = genApiDescription.Get(nodeTemplate.PValue);

			_cds.Add(invalidationCache.RegisterForInvalidationNotification(_nodeTemplate, ReadValuesAndFireUpdated));
			_cds.Add(invalidationCache.RegisterForInvalidationNotification(_pValue, ReadValuesAndFireUpdated));
		}
		ReadValues();
	}

	void ReadValuesAndFireUpdated(INodeAttributeTemplate n)
	{
		// The access mode is refreshed before reading, because the change that raised the
		// notification may also have changed readability.
		UpdateAccessMode();
		ReadValues();
		FireUpdated(n);
	}

	public bool IsImplemented => true;
	public bool Value
	{
		get => _pstValue;
		set
		{

			VideoExceptionMVS.ThrowIfError(_camera.MV_CC_SetBoolValue_NET(_nodeTemplate.Name, value), nameof(_camera.MV_CC_SetBoolValue_NET));

			//value can be affected by other values
			_invalidationCache.Invalidate(_pValue);

		}
	}

	private void ReadValues()
	{
		ReadValueIfAccessible(_readValue, nameof(_camera.MV_CC_GetBoolValue_NET));
	}

	private Int32 ReadValueFromCamera()
	{
		return _camera.MV_CC_GetBoolValue_NET(_nodeTemplate.Name, ref _pstValue);
	}

	/// <summary>
	/// The finally block still disposes the base and sets the flag when releasing the registrations
	/// throws.
	/// </summary>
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
}
