namespace MelraLin.Video.Filtering.DirectX.Convert;

/// <summary>
/// Two values that belong together, such as the source and target pixel format of one conversion.
/// </summary>
public readonly record struct Pair<TFirst, TSecond>(TFirst First, TSecond Second);
