namespace MelraLin.MotionCatalyst.DomainModel.Utils;

/// <summary>
/// Immutable warning value: its text, type, and a critical flag.
/// </summary>
public readonly record struct Warning(string Text, WarningTypeEnum WarningType, bool Critical);
