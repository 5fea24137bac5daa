using System;

namespace MelraLin.FileSystem
{
	/// <summary>
	/// Specifies reading and writing permissions.
	/// </summary>
	[Flags]
	public enum FileAccess
	{
		/// <summary>
		/// <para>Allow only reading.</para>
		/// <para>It cannot be combined with <see cref="Write"/> or <see cref="ReadWrite"/>.</para>
		/// </summary>
		Read      = 1,

		/// <summary>
		/// <para>Allow only writing, existing contents are deleted.</para>
		/// <para>It cannot be combined with <see cref="Read"/> or <see cref="ReadWrite"/>.</para>
		/// </summary>
		Write     = 2,

		/// <summary>
		/// <para>Allow both reading and writing.</para>
		/// <para>It cannot be combined with <see cref="Read"/> or <see cref="Write"/>.</para>
		/// </summary>
		ReadWrite = 3,
	}
}
