/*
 * Carries a single analysis result code string as the record's only data.
 */
namespace TelnoRen.Model.Interfaces.Messages.DataBoxes;

public sealed record KeyMetricsMissingDialogMessage( string AnalysisResultCode );
