/*
 * Shared base for camera setting nodes: it caches the node's access mode from the camera SDK and
 * derives readability and writability from that cache. Subclasses call UpdateAccessMode to refresh
 * it, FireUpdated to raise Updated, and ReadValueIfAccessible to send reads through NodeValueRead,
 * which can refresh the mode itself through the explicit INodeAccessState member.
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
using System.Linq;

namespace MelraLin.Video.MVS.Settings;

[DebuggerDisplay("{Name}")]
public class SettingNodeBase : IGenICamNode, IDisposable, INodeAccessState
{
	private readonly MyCamera _camera;
	private readonly ITypeEx _nodeTemplate;
	bool _isDisposed;
	private MyCamera.MV_XML_AccessMode _pAccessMode;


	protected SettingNodeBase(MyCamera camera, ITypeEx nodeTemplate)
	{
		_camera = camera ?? throw new ArgumentNullException(nameof(camera));
		_nodeTemplate = nodeTemplate ?? throw new ArgumentNullException(nameof(nodeTemplate));

		// Fills the access-mode cache before any subclass reads; an SDK error here throws
		// VideoExceptionMVS and the node is not created.
		UpdateAccessMode();
	}


	public event Action<IGenICamNode> Updated;


	public string Description => _nodeTemplate.Description;
	public string DisplayName => _nodeTemplate.DisplayName;
	/// <summary>
	/// Both flags use only the cached mode, so they stay stale until UpdateAccessMode runs; any
	/// mode other than read-only, write-only or read-write makes both false.
	/// </summary>
	public bool IsReadable => _pAccessMode is MyCamera.MV_XML_AccessMode.AM_RO or MyCamera.MV_XML_AccessMode.AM_RW;
	public bool IsWritable => _pAccessMode is MyCamera.MV_XML_AccessMode.AM_WO or MyCamera.MV_XML_AccessMode.AM_RW;
	public string Name => _nodeTemplate.Name;


	public virtual void Dispose()
	{
		if (_isDisposed) return;

		try
		{

		}
		finally
		{
			_isDisposed = true;
		}

	}


	protected void FireUpdated(INodeAttributeTemplate n)
	{
		Updated?.Invoke(this);
	}

	protected void UpdateAccessMode()
	{
		VideoExceptionMVS.ThrowIfError(_camera.MV_XML_GetNodeAccessMode_NET(_nodeTemplate.Name, ref _pAccessMode), nameof(_camera.MV_XML_GetNodeAccessMode_NET));
	}

	void INodeAccessState.RefreshAccessMode() => UpdateAccessMode();

	/// <summary>
	/// Reads a value from the camera, tolerating device errors such as an unavailable node.
	/// </summary>
	protected bool ReadValueIfAccessible(Func<int> read, string methodName) => NodeValueRead.Run(this, read, methodName);
}
