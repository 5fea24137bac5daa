/*
 * Builds a Protocol from three parts: an analysis object chosen per protocol value, two lists of
 * analysis-entry classes (one for Live, one for Playback), and a plate layout. The entry classes
 * are found by reflection over classes carrying AnalysisEntryAttribute, and each attribute is
 * tested against the requested protocol, mode and meta info. The reflection scan runs once, in a
 * static field initializer. Lookups per (protocol, mode, metaInfo) triple go through
 * FuncExtensions.ThreadsafeMemoize.
 */
using MelraLin.MotionCatalyst.DomainModel.Protocol;
using MelraLin.Utils.Extensions;
using TelnoRen.Model.Analysis;
using TelnoRen.Model.Databox;
using TelnoRen.Model.Interfaces;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace TelnoRen.Model.Protocol
{
	/// <summary>
	/// Builds a Protocol from its enum value: an analysis that may be null, the entry types allowed
	/// for the Live and Playback modes, and a plate layout.
	/// </summary>
	public static class ProtocolFactory
	{
		/// <summary>
		/// Entry types are resolved before the analysis. A protocol value not handled by
		/// GetAnalysisInstance therefore throws NotImplementedException only after the entry-type
		/// lookup has already run. A null metaInfo is passed unchanged to the entry filters.
		/// </summary>
		public static Protocol Create(Protocols protocolEnum, AnalysisEntryMetaInfo? metaInfo = null, Handedness handedness = Handedness.Right)
		{
			AnalysisEntryTypes analysisEntryTypes = GetAnalysisEntryTypes(protocolEnum, metaInfo);
			ProtocolAnalysis analysisInstance = GetAnalysisInstance(protocolEnum);
			PlateLayout plateLayout = GetPlateLayout(protocolEnum, handedness);
			return new Protocol(analysisInstance, analysisEntryTypes, plateLayout, protocolEnum);
		}

		/// <summary>
		/// Of the named values, only SkiingJump gets an analysis object, so the Protocol receives
		/// null for every other one. A value not named here, such as a combination of flags,
		/// reaches the default arm and throws.
		/// </summary>
		private static ProtocolAnalysis GetAnalysisInstance(Protocols protocolEnum) =>
			protocolEnum switch
			{
				Protocols.GolfProfile => null,
				Protocols.BowlingFreeComboGeneral => null,
				Protocols.GolfDriver => null,
				Protocols.SkiingJump => new SkiJumpProtocolAnalysis(),
				Protocols.SnowboardingJump => null,
				Protocols.BowlingFreeVE2 => null,
				Protocols.TennisForehand => null,
				Protocols.GolfingBriteTix => null,
				Protocols.FootballPass => null,
				Protocols.BaseballPitch => null,
				Protocols.PoleVaultFreeCombo => null,
				Protocols.TableTennisExample => null,
				Protocols.CrossCountrySkiing => null,
				Protocols.PoleVaultBackup => null,
				Protocols.ShorttrackStarts => null,
				Protocols.GolfPutting => null,
				Protocols.GolfChipping => null,
				Protocols.HurdlesRunning => null,
				Protocols.ThrowAnalysis => null,
				Protocols.SpeedSkatingArms => null,
				Protocols.LongTrackStart => null,
				Protocols.VerticalJump => null,
				Protocols.KayakStart => null,
				Protocols.CyclingBacksideVIA => null,
				Protocols.RowingErgomenter => null,
				Protocols.SwimmingStarts => null,
				Protocols.FoilFencing => null,
				Protocols.EpeeFencing => null,
				Protocols.SabreFencing => null,
				Protocols.BoxingPunch => null,
				Protocols.VolleyballSpike => null,
				Protocols.BasketballShot => null,
				Protocols.CricketBowling => null,
				Protocols.JavelinThrow => null,
				Protocols.SprintStart => null,
				Protocols.LongJumpTakeoff => null,
				Protocols.HighJumpTakeoff => null,
				Protocols.WeightliftingSnatch => null,
				Protocols.GymnasticsLanding => null,
				Protocols.RunningGait => null,
				Protocols.BadmintonSmash => null,
				Protocols.All => null,
				Protocols.NotSet => null,
				_ => throw new NotImplementedException($"There is no implemented support for the {protocolEnum} protocol")
			};

		/// <summary>
		/// Both lists use the same protocol and metaInfo and differ only in the presentation mode.
		/// </summary>
		private static AnalysisEntryTypes GetAnalysisEntryTypes(Protocols protocol, AnalysisEntryMetaInfo metaInfo) =>
			new AnalysisEntryTypes(analysisEntriesLive: GetAnalysisEntryTypes(protocol, DataBoxPresentationMode.Live, metaInfo),
								   analysisEntriesPlayback: GetAnalysisEntryTypes(protocol, DataBoxPresentationMode.Playback, metaInfo));

		private static List<Type> GetAnalysisEntryTypes(Protocols protocol, DataBoxPresentationMode mode, AnalysisEntryMetaInfo? metaInfo)
		{
			// The three arguments are packed into one tuple so the memoized function has a single
			// key. Tuple equality compares each component, so whether two metaInfo values hit the
			// same entry depends on AnalysisEntryMetaInfo's own equality.
			return GetAnalysisEntryTypesMemoized((protocol, mode, metaInfo));
		}

		private static readonly Func<(Protocols protocol, DataBoxPresentationMode mode, AnalysisEntryMetaInfo? metaInfo), List<Type>> GetAnalysisEntryTypesMemoized =
			FuncExtensions.ThreadsafeMemoize(((Protocols protocol, DataBoxPresentationMode mode, AnalysisEntryMetaInfo? metaInfo) v) => GetAnalysisEntryTypesInternal(v.protocol, v.mode, v.metaInfo));

		private static List<Type> GetAnalysisEntryTypesInternal(Protocols protocol, DataBoxPresentationMode mode, AnalysisEntryMetaInfo? metaInfo) =>
			GetAnalysisEntryTypes(s =>
			{
				// HasFlag is true when every bit of the argument is set in the attribute's flags.
				// For example, an attribute marked GolfDriver|GolfPutting matches a GolfDriver
				// request. The All check passes only when all bits of All are present in the
				// attribute.
				if (s.Protocols.HasFlag(protocol) ||
					s.Protocols.HasFlag(Protocols.All))
				{
					// The single attribute is wrapped in a collection so the list-based filters
					// can be reused. Experimental entries are rejected here. The device filter
					// must keep the attribute, and then the available-data filter gives the final
					// answer.
					if (s.Usage.HasFlag(mode) &&
						s.IsExperimental == false &&
						AnalysisEntryFilter.FilterOnDevice([s], metaInfo).Any())
						return AnalysisEntryFilter.FilterOnAvailableData([s], metaInfo).Any();
				}
				return false;
			});

		/// <summary>
		/// A class is kept if any one of its AnalysisEntryAttribute instances passes the filter.
		/// Classes without the attribute are dropped, and the result keeps the order of
		/// AllAnalysisEntryAttributes.
		/// </summary>
		private static List<Type> GetAnalysisEntryTypes(Func<AnalysisEntryAttribute, bool> filter) =>
			AllAnalysisEntryAttributes
				.Where(x => x.attributes != null && x.attributes.Length > 0)
				.Where(x => x.attributes!.Cast<AnalysisEntryAttribute>().Any(filter))
				.Select(x => x.type)
				.ToList();

		/// <summary>
		/// This is filled when the class is first used. If GetTypes fails while loading types, the
		/// exception surfaces as a TypeInitializationException on that first use.
		/// </summary>
		private static readonly List<(object[]? attributes, Type type)> AllAnalysisEntryAttributes = GetAllAnalysisEntryAttributes();

		/// <summary>
		/// Only the assembly named TelnoRen.Model is scanned. AsParallel gives no ordering
		/// guarantee, so the entry-type order can differ between runs.
		/// </summary>
		private static List<(object[]? attributes, Type type)> GetAllAnalysisEntryAttributes() =>
				AppDomain.CurrentDomain.GetAssemblies()
										.AsParallel()
										.Where(a => a.GetName().Name == "TelnoRen.Model")
										.SelectMany(a => a.GetTypes(), (a, t) => new { a, t })
										.Where(a => a.t.IsClass)
										.Select(a => new { a, attributes = a.t.GetCustomAttributes(typeof(AnalysisEntryAttribute), true) })
										.Select(a => (a.attributes, a.a.t))
										.ToList();

		/// <summary>
		/// Every call returns a new default PlateLayout, whatever protocol or handedness is passed.
		/// </summary>
		private static PlateLayout GetPlateLayout(Protocols protocolEnum, Handedness handedness)
		{
			return new PlateLayout();
		}
	}
}
