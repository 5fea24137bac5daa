using System.Collections.Immutable;

namespace TelnoRen.Model.Interfaces;

public sealed record ValidationIssue
{
    public required ValidationIssueCode Code { get; init; }           // machine-friendly, never localized
    /// <summary>
    /// Create fills this from a copy of the params array, so later changes to the caller's array
    /// never show here; calling it with no args gives an empty array.
    /// </summary>
    public required ImmutableArray<object> Args { get; init; }           // positional placeholders
    public required string MessageKey { get; init; }           // resource key

    /// <remarks>
    ///     ImmutableArray gives value-equality for unit tests and guarantees that
    ///     no consumer mutates the payload later.
    /// </remarks>
    public static ValidationIssue Create(ValidationIssueCode code,
        string messageKey,
        params object[] args) => new()
        {
            Code = code,
            MessageKey = messageKey,
            Args = [.. args]
        };
}
