/*
 * The lookup helpers find the first bookmark whose type ID matches a string or a Guid. The
 * ordering helpers check that bookmark times rise in sequence order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MelraLin.Utils.Extensions;
using TelnoRen.Model.Interfaces.Entities;

namespace TelnoRen.Model.Interfaces.Analysis
{
	public static class BookmarksExtensions
	{
		public static Bookmark TryGetBookmarkFromTypeID(this Bookmarks bookmarks,
		    string bookmarkTypeID)
		{
			return bookmarks.FirstOrDefault(v => v.TypeID.Equals(bookmarkTypeID));
		}

		public static Bookmark TryGetBookmarkFromTypeID(this Bookmarks bookmarks,
		    Guid bookmarkTypeID)
		{
			// Guid.ToString gives the lowercase hyphenated form, and string.Equals compares
			// ordinally and case-sensitively, so a stored ID must use exactly that form to match.
			return bookmarks.FirstOrDefault(v => v.TypeID.Equals(bookmarkTypeID.ToString()));
		}

		public static AnalysedBookmark TryGetBookmarkFromTypeID(
			this IEnumerable<AnalysedBookmark> bookmarks,
			string bookmarkTypeID)
		{
			return bookmarks.FirstOrDefault(v => v.Info.TypeID.Equals(bookmarkTypeID));
		}

		public static AnalysedBookmark TryGetBookmarkFromTypeID(
			this IEnumerable<AnalysedBookmark> bookmarks,
			Guid bookmarkTypeID)
		{
			return bookmarks.FirstOrDefault(v => v.Info.TypeID.Equals(bookmarkTypeID.ToString()));
		}

		/// <summary>
		/// Checks the order as given, without sorting; Bookmarks calls this on its stored list so
		/// that its indices and its time order agree.
		/// </summary>
		public static void EnforceTimeOrderMatchesIndices(this IEnumerable<Bookmark> bookmarks)
		{
            if (!TimeOrderMatchesIndices(bookmarks))
            {
	            throw new InvalidOperationException("Incorrect bookmarks ordering");
            }
        }

	    public static bool TimeOrderMatchesIndices(this IEnumerable<AnalysedBookmark> bookmarks)
	    {
		    return bookmarks.Select(v => v.Time).IsIncreasing();
        }

        public static bool TimeOrderMatchesIndices(this IEnumerable<Bookmark> bookmarks)
	    {
		    return bookmarks.Select(v => v.Time).IsIncreasing();
        }
	}
}
