/*
 * Holds a list of bookmarks as an immutable value. It rejects null items and out-of-order times
 * when built, always enumerates by time, finds the golf or generic points by type ID and compares
 * by content. A default-constructed instance has no list, and every member treats that as empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TelnoRen.Model.Interfaces.Entities;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Types.Extensions;

namespace TelnoRen.Model.Interfaces.Analysis
{
	public readonly struct Bookmarks : IReadOnlyList<Bookmark>, IEquatable<Bookmarks>
	{
		private readonly IReadOnlyList<Bookmark> _bookmarks;

		public Bookmarks(params Bookmark[] bookmarks)
			: this(ToReadOnlyList(bookmarks))
		{

		}
		public Bookmarks(IEnumerable<Bookmark> bookmarks = null)
			: this(ToReadOnlyList(bookmarks))
		{

		}

		/// <summary>
		/// Every constructor ends here, so the null and order checks cover all instances that are
		/// not default-constructed.
		/// </summary>
		public Bookmarks(IReadOnlyList<Bookmark> bookmarks)
		{
			_bookmarks = bookmarks ?? throw new ArgumentNullException(nameof(bookmarks));
			_bookmarks.EnforceTimeOrderMatchesIndices();
		}

		public Bookmark TimingBookmark => Impact;

		/// <summary>
		/// Each lookup accepts either the golf or the generic type ID for the same position, so
		/// bookmarks from both presets answer StartOfTakeAway, TopOfSwing and Impact.
		/// </summary>
		public Bookmark StartOfTakeAway => _bookmarks?.FirstOrDefault(x => x.TypeID == BookmarkPresets.GolfSwing.Preset3Point.StartOfTakeAway.TypeID || x.TypeID == BookmarkPresets.Generic.Preset3Point.Point1.TypeID);
		public Bookmark TopOfSwing => _bookmarks?.FirstOrDefault(x => x.TypeID == BookmarkPresets.GolfSwing.Preset3Point.TopOfSwing.TypeID || x.TypeID == BookmarkPresets.Generic.Preset3Point.Point2.TypeID);
		public Bookmark Impact => _bookmarks?.FirstOrDefault(x => x.TypeID == BookmarkPresets.GolfSwing.Preset3Point.Impact.TypeID || x.TypeID == BookmarkPresets.Generic.Preset3Point.Point3.TypeID);

		/// <summary>
		/// Both use the time-sorted enumerator. With bookmarks at 2 s and 3 s the visible range is
		/// 1.5 s to 4 s, and both values are null when there are no bookmarks.
		/// </summary>
		public TimeSpan? VisibleDataStart => this.FirstOrDefault()?.Time - TimeSpan.FromSeconds(0.5);
		public TimeSpan? VisibleDataEnd => this.LastOrDefault()?.Time + TimeSpan.FromSeconds(1);

		public IEnumerator<Bookmark> GetEnumerator()
		{
			// Always return in time order
			return ((IEnumerable<Bookmark>)_bookmarks?.OrderBy(v => v.Time) ?? new List<Bookmark>()).GetEnumerator();
		}


		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		public int Count => _bookmarks?.Count ?? 0;

		public bool IsDefault => _bookmarks?.All(x => x.IsDefault) ?? true;

		private static IReadOnlyList<Bookmark> ToReadOnlyList(IEnumerable<Bookmark> bookmarks)
		{
			if (bookmarks != null && bookmarks.Any(v => v == null))
			{
				throw new ArgumentNullException(nameof(bookmarks), "One of the bookmarks was null");
			}
			// An existing read-only list, including a params array, is kept by reference and not
			// copied; null input becomes an empty array.
			if (bookmarks is IReadOnlyList<Bookmark> list)
			{
				return list;
			}
			return (IReadOnlyList<Bookmark>)bookmarks?.ToList().AsReadOnly() ?? new Bookmark[0];
		}

		/// <summary>
		/// Two default instances are equal because both lists are null; otherwise the items are
		/// compared in stored order with Bookmark.BookmarkComparer.
		/// </summary>
		public bool Equals(Bookmarks other)
		{
			if (ReferenceEquals(_bookmarks, other._bookmarks))
			{
				return true;
			}
			return _bookmarks != null &&
				   other._bookmarks != null &&
				   _bookmarks.SequenceEqual(other._bookmarks, Bookmark.BookmarkComparer);
		}

		public override bool Equals(object obj)
		{
			if (ReferenceEquals(null, obj))
			{
				return false;
			}
			return obj is Bookmarks && Equals((Bookmarks)obj);
		}
		public override int GetHashCode()
		{
			return (_bookmarks != null ? _bookmarks.GetHashCodeAggregate() : 0) * 397;
		}

		public Bookmark this[int index] => _bookmarks?[index];
	}
}
