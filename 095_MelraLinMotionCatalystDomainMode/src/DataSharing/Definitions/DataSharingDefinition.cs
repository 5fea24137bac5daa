/*
 * Nested mutable records describe data-sharing settings: an optional monitoring interval, an
 * optional daily quota, and criteria, each holding restrictions, a limit and sort orders. Record
 * equality compares property values, but List properties compare by reference.
 */
using System;
using System.Collections.Generic;
using MelraLin.DomainModel.DataSharing.Definitions;

namespace MelraLin.MotionCatalyst.DomainModel.DataSharing.Definitions;

public sealed record DataSharingDefinition
{
	public MonitoringComposition? Monitoring { get; set; }

	public QuotaComposition? Quota { get; set; }

	/// <summary>
	/// No initializer, so this stays null until assigned despite its non-nullable type.
	/// </summary>
	public List<CriteriaComposition> Criteria { get; set; }

	public sealed record CriteriaComposition
	{
		public string? Name { get; set; }

		public List<RestrictionComposition>? Restrictions { get; set; }

		public int? Limit { get; set; }

		public List<SortComposition>? Sort { get; set; }

		public sealed record RestrictionComposition
		{
			public CriteriaItemEnum? Type { get; set; }

			public OperatorTypeEnum? Operator { get; set; }

			/// <summary>
			/// Typed as object, so nothing here checks it against Type or Operator.
			/// </summary>
			public object? Value { get; set; }
		}

		public sealed record SortComposition
		{
			public CriteriaItemEnum? Type { get; set; }

			public SortOrientationEnum? Orientation { get; set; }
		}
	}

	public sealed record QuotaComposition
	{
		public DailyComposition? Daily { get; set; }

		public sealed record DailyComposition
		{
			public QuotaTypeEnum? Type { get; set; }

			public int? Value { get; set; }
		}
	}

	public sealed record MonitoringComposition
	{
		/// <summary>
		/// Any int, or null, is accepted; no range is enforced here.
		/// </summary>
		public int? EveryMinutes { get; set; }
	}
}
