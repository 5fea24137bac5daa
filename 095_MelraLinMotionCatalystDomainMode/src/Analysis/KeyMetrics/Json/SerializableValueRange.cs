/*
 * JSON shape for valid and target bounds, each optional and null when absent, plus a list of
 * activity names that defaults to empty.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace MelraLin.MotionCatalyst.DomainModel.Analysis.KeyMetrics.Json;

public sealed record SerializableValueRange
{
	[JsonPropertyName("validMin")]
	public double? ValidMin { get; set; }
	
	[JsonPropertyName("validMax")]
	public double? ValidMax { get; set; }
	
	[JsonPropertyName("targetMin")]
	public double? TargetMin { get; set; }
	
	[JsonPropertyName("targetMax")]
	public double? TargetMax { get; set; }
	
	[JsonPropertyName("activities")]
	public List<string> Activities { get; set; } = [];
}
