/*
 * Wraps a file with its creation time, read once at construction, so collections of files can be
 * sorted by when each was created.
 */
using System;
using System.IO;

namespace TelnoRen
{
	internal struct SortableFileDate : IComparable<SortableFileDate>
	{
		public readonly FileInfo Info;
		private readonly DateTime _creationTime;
		
		public SortableFileDate( FileInfo info )
		{
			Info = info;
			// Read here once, so every later comparison uses this stored value rather than reading
			// the file again.
			_creationTime = info.CreationTime;
		}
		
		public int CompareTo( SortableFileDate other )
		{
			return DateTime.Compare( _creationTime, other._creationTime );
		}
	}
}
