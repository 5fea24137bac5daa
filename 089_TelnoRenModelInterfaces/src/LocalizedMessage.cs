namespace TelnoRen.Model.Interfaces;

/// <param name="Key">
///     Resource key
///     <code>
///
///         For example
/// 
///         public static readonly LocalizedMessage Incorrect = new(nameof(TelnoRenResourceKeys.Incorrect));
///     </code>
/// </param>
/// <param name="Args">
///     <code>
///
///         For example
/// 
///         public static readonly LocalizedMessage Incorrect = new(
///             nameof(CaptureResourceKeys.Incorrect),
///             "xc == yc");
///     </code>
/// </param>
public sealed record LocalizedMessage(string Key, params object[] Args);
