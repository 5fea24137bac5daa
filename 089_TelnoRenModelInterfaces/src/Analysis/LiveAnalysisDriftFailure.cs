namespace TelnoRen.Model.Interfaces.Analysis;

/// <summary>
/// An analysis result with the drift failure.
/// </summary>
/// <param name="Title">Title of the failure.</param>
/// <param name="Message">User readable description of the failure.</param>
/// <param name="AffectedDevices">List of device names.</param>
public sealed record LiveAnalysisDriftFailure(string Title, string Message, IReadOnlyList<string> AffectedDevices);
