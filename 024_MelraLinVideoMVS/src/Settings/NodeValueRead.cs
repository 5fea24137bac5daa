using MotionCatalyst.Logging;

namespace MelraLin.Video.MVS.Settings;

/// <summary>
/// Fault-tolerant reads of camera node values. Some nodes may not be accessible in the
/// current camera state even if the node reports as readable. Such failures must not
/// propagate as camera fatal.
/// </summary>
internal static class NodeValueRead
{
	/// <summary>MV_E_GC_ACCESS: node accessing condition error</summary>
	internal const int InaccessibleNodeError = unchecked((int)0x80000106);

	/// <summary>
	/// Reads a camera node value if it is readable. Returns true when the read succeeded.
	/// If the node has become unreadable in the current state, it returns false and keeps
	/// the last known value. Only other failures throw.
	/// </summary>
	public static bool Run(INodeAccessState node, Func<int> read, string methodName)
	{
		ArgumentNullException.ThrowIfNull(node);
		ArgumentNullException.ThrowIfNull(read);

		// A cached non-readable mode may be stale, so it is refreshed once before giving up.
		if (!node.IsReadable)
		{
			node.RefreshAccessMode();
			if (!node.IsReadable)
			{
				return false;
			}
		}

		// A node can report readable and still fail with an access error, so the access mode is
		// checked again after the read.
		var ret = read();
		if (ret == InaccessibleNodeError)
		{
			// A read is one of the very few useful triggers to update the access mode again
			node.RefreshAccessMode();
			if (!node.IsReadable)
			{
				Log.Video.Debug($"{node.Name}: not readable in the camera's current state, keeping the last value");
				return false;
			}
		}

		// When the refreshed mode still says readable, the access error is thrown like any other
		// failure.
		VideoExceptionMVS.ThrowIfError(ret, methodName);
		return true;
	}
}
