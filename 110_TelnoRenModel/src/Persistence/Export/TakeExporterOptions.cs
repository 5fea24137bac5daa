/*
 * Mutable record of boolean flags, so two instances with equal flags compare equal.
 */
namespace TelnoRen.Model.Persistence.Export;

public sealed record TakeExporterOptions
{
	public bool OverwriteAutomatically { get; set; }

	public bool IncludeOwner { get; set; }

	public bool IncludeStats { get; set; }

	public bool IncludeCalibrationHistory { get; set; }

	public bool DLC { get; set; }
}
