/*
 * Wraps a command camera node, which has no value to cache. Execute sends the command through the
 * SDK, throwing on any error code, and then invalidates the value node so dependent nodes re-read.
 * When the template has a value node, invalidation of either node is forwarded to listeners
 * through FireUpdated without any read.
 */
using System;
using MelraLin.Utils.Extensions;
using MelraLin.Video.GenICam;
using MelraLin.Video.GenICam.GenApi;
using MotionCatalyst.Logging;
using MvCamCtrl.NET;
using TelnoRen.Utilities;


namespace MelraLin.Video.MVS.Settings;

public sealed class SettingNodeCommand : SettingNodeBase, IGenICamNodeCommand
{
	private readonly MyCamera _camera;
	private readonly IGenApiTypeInvalidationCache _invalidationCache;
	private readonly INodeAttributeTemplate _pValue;
	private readonly ICommandType _nodeTemplate;
	bool _isDisposed;
	private readonly DisposableGroup _cds = new();

	public SettingNodeCommand(MyCamera camera, ICommandType nodeTemplate, IGenApiDescription genApiDescription, IGenApiTypeInvalidationCache invalidationCache) : base(camera, nodeTemplate)
	{
		_camera = camera ?? throw new ArgumentNullException(nameof(camera));
		_nodeTemplate = nodeTemplate ?? throw new ArgumentNullException(nameof(nodeTemplate));
		_invalidationCache = invalidationCache ?? throw new ArgumentNullException(nameof(invalidationCache));

		if (_nodeTemplate.PValue is not null)
		{
			_pValue = genApiDescription.Get(_nodeTemplate.PValue);
			_cds.Add(invalidationCache.RegisterForInvalidationNotification(_nodeTemplate, FireUpdated));
			_cds.Add(invalidationCache.RegisterForInvalidationNotification(_pValue, FireUpdated));
		}
	}

	public override void Dispose()
	{
		if (_isDisposed) return;

		try
		{
			// Registrations are released first; the finally block disposes the base and sets the
			// flag even if that throws.
			_cds.Dispose();
		}
		finally
		{
			base.Dispose();
			_isDisposed = true;
		}
	}

	public void Execute()
	{
		VideoExceptionMVS.ThrowIfError(_camera.MV_CC_SetCommandValue_NET(_nodeTemplate.Name), nameof(_camera.MV_CC_SetCommandValue_NET));

		//value can be affected by other values
		_invalidationCache.Invalidate(_pValue);

	}

}
