/*
 * Defines kinds of bookmark and sport-specific sets of them. Each BookmarkInfo holds a type ID, a
 * name and an offset from a trigger, and a preset groups several of them with the offsets rising
 * through the array. GetDefaultBookmarks shifts those offsets by a trigger time to build default
 * Bookmark entities. BookmarkPresets holds one shared instance per preset, and GetPresetForSport
 * picks the instance that matches a sport.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MelraLin.Utils.Types.Extensions;
using TelnoRen.Model.Interfaces.Analysis;
using TelnoRen.Model.Interfaces.Entities;
using MelraLin.ObvaNex.Dto;

namespace TelnoRen.Model.Interfaces.Analysis
{
	/// <summary>
	/// DefaultTimeRelativeToTrigger is an offset from the trigger: a negative value lies before it
	/// and zero lies at it.
	/// </summary>
	public class BookmarkInfo
	{
		public BookmarkInfo(string typeID, string name, TimeSpan defaultTimeRelativeToTrigger)
		{
			TypeID = typeID;
			Name = name;
			DefaultTimeRelativeToTrigger = defaultTimeRelativeToTrigger;
		}

		public TimeSpan DefaultTimeRelativeToTrigger { get; }

		public string Name { get; }

		public string TypeID { get; }

		/// <summary>
		/// Builds a bookmark of this kind at an absolute time; isDefault and id go straight to the
		/// Bookmark constructor.
		/// </summary>
		public TelnoRen.Model.Interfaces.Entities.Bookmark Create(TimeSpan time, bool isDefault = false, int id = 0)
		{
			return new TelnoRen.Model.Interfaces.Entities.Bookmark(this, time, isDefault, id);
		}
	}

	public static class BookmarkPresets
	{
		public static BookmarksPreset GetPresetForSport(SportEnum sport)
		{
			// Any sport other than golf, ski jump and baseball falls back to the generic
			// three-point preset.
			switch (sport)
			{
				case SportEnum.Golf:
					return BookmarkPresets.GolfSwing.Preset3Point;
				case SportEnum.SkiJump:
					return BookmarkPresets.SkiJump.Preset3Point;
				case SportEnum.Baseball:
					return BookmarkPresets.Baseball.Preset3Point;
				default:
					return BookmarkPresets.Generic.Preset3Point;
			}
		}

		/// <summary>
		/// Each nested holder keeps a single preset instance in a static readonly field, so
		/// repeated lookups return the same object.
		/// </summary>
		public static class Generic
		{
			public static readonly Generic3PointsPreset Preset3Point = new Generic3PointsPreset();
		}

		public static class GolfSwing
		{
			public static readonly GolfSwing3PointsPreset Preset3Point = new GolfSwing3PointsPreset();
		}

		public static class SkiJump
		{
			public static readonly SkiJump3PointsPreset Preset3Point = new SkiJump3PointsPreset();
		}

		public static class Baseball
		{
			public static readonly Baseball3PointsPreset Preset3Point = new Baseball3PointsPreset();
		}
	}

	public abstract class BookmarksPreset
	{
		protected BookmarksPreset(string name, BookmarkInfo[] bookmarks)
		{
			Name = name;
			Bookmarks = bookmarks;
		}

		public BookmarkInfo[] Bookmarks { get; }

		public string Name { get; }

		/// <summary>
		/// Adds the trigger time to each offset and passes true in the isDefault position. For the
		/// generic preset with a trigger at 5 s, the result is 4 s, 4.67 s and 5 s, in array order.
		/// </summary>
		public ICollection<TelnoRen.Model.Interfaces.Entities.Bookmark> GetDefaultBookmarks(TimeSpan triggerTimeRelativeToTake)
		{
			return Bookmarks.Select(bi => new TelnoRen.Model.Interfaces.Entities.Bookmark(bi, bi.DefaultTimeRelativeToTrigger + triggerTimeRelativeToTake, true)).ToArray();
		}
	}

	public class Generic3PointsPreset : BookmarksPreset
	{
		/// <summary>
		/// The array lists the points by rising offset (-1000, -330 and 0 ms), which is the order
		/// Bookmarks checks when it is built from these defaults.
		/// </summary>
		internal Generic3PointsPreset()
			: base("Generic - 3 points", new[] { Point1Static, Point2Static, Point3Static })
		{
		}

		public BookmarkInfo Point1 => Point1Static;
		public BookmarkInfo Point2 => Point2Static;
		public BookmarkInfo Point3 => Point3Static;

		private static readonly BookmarkInfo Point1Static = new BookmarkInfo("81ca037a-b5ca-479e-a4f5-4d574fe44a86", "1", TimeSpan.FromMilliseconds(-1000));
		private static readonly BookmarkInfo Point2Static = new BookmarkInfo("41c0af8c-cd5b-4a18-bc88-424cd4bcc145", "2", TimeSpan.FromMilliseconds(-330));
		private static readonly BookmarkInfo Point3Static = new BookmarkInfo("e2f84dee-016d-46fc-97f9-1dfe1627f794", "3", TimeSpan.FromSeconds(0));
	}

	public class GolfSwing3PointsPreset : BookmarksPreset
	{
		internal GolfSwing3PointsPreset()
			: base("Golf Swing - 3 points", new[] { StartOfTakeAwayStatic, TopOfSwingStatic, ImpactStatic })
		{
		}

		public static readonly BookmarkInfo ImpactStatic = new BookmarkInfo("269cf972-5d8d-41b5-9e4c-758367b62426", "Impact", TimeSpan.FromSeconds(0));
		public static readonly BookmarkInfo StartOfTakeAwayStatic = new BookmarkInfo("5bdb8bfd-2576-4cc1-a9fe-af8b37299a97", "Start of Take Away", TimeSpan.FromMilliseconds(-1000));
		public static readonly BookmarkInfo TopOfSwingStatic = new BookmarkInfo("4161f12f-ba49-4b9c-a1a0-48ec9be76a45", "Top of Swing", TimeSpan.FromMilliseconds(-330));

		public BookmarkInfo Impact => ImpactStatic;
		public BookmarkInfo StartOfTakeAway => StartOfTakeAwayStatic;
		public BookmarkInfo TopOfSwing => TopOfSwingStatic;

		/// <summary>
		/// The three bookmarks reach Bookmarks in this order, so its constructor throws
		/// InvalidOperationException if the given times fail its time-order check.
		/// </summary>
		public Bookmarks Create(TimeSpan startOfTakeAway, TimeSpan topOfSwing, TimeSpan impact)
		{
			return new Bookmarks(
				StartOfTakeAway.Create(startOfTakeAway),
				TopOfSwing.Create(topOfSwing),
				Impact.Create(impact)
			);
		}
	}

	/// <summary>
	/// Baseball
	/// - 0 - Load
	/// - 1 - Swing initiation
	/// - 2 - Contact
	/// </summary>
	public class Baseball3PointsPreset : BookmarksPreset
	{
		internal Baseball3PointsPreset()
			: base("Baseball - 3 points", new[] { LoadStatic, SwingInitiationStatic, ContactStatic })
		{
		}

		private static readonly BookmarkInfo LoadStatic = new BookmarkInfo("9c03d9c1-88a5-4393-ac6e-c787b133c687", "Load", -1.s());
		private static readonly BookmarkInfo SwingInitiationStatic = new BookmarkInfo("40bb257d-28af-4427-b369-a4a39073928d", "Swing initiation", -100.ms());
		private static readonly BookmarkInfo ContactStatic = new BookmarkInfo("dce8789d-3469-4140-9919-1c5d2d3a201b", "Contact", 0.s());

        public BookmarkInfo Load => LoadStatic;
		public BookmarkInfo SwingInitiation => SwingInitiationStatic;
		public BookmarkInfo Contact => ContactStatic;
	}
}
