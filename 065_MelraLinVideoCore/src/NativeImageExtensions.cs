namespace MelraLin.Video.Core;

/// <summary>
/// Helpers for native pointer collections.
/// </summary>
public static class NativeImageExtensions
{
	/// <summary>
	/// Counts leading non-zero pointers; stops at the first zero, so later entries are ignored.
	/// </summary>
	public static int CountNotNull(Span<nint> ptr)
	{
		for (var x = 0; x < ptr.Length; x++)
			if (ptr[x] == nint.Zero)
				return x;

		return ptr.Length;
	}
}
