using System.Collections.Immutable;

namespace TelnoRen.Model.Interfaces.Station;

/// <summary>
/// One render-ready row for the status banner. The message named by
/// <see cref="MessageKey"/> is formatted with positional arguments from
/// <see cref="MessageArgs"/>, and shown according to <see cref="Severity"/>.
/// </summary>
public sealed record StatusItem(
  StatusItemId Id,
  StatusSeverity Severity,
  string MessageKey,
  ImmutableArray<object> MessageArgs,
  StatusActionType? Action,
  Guid? StationId = null);
