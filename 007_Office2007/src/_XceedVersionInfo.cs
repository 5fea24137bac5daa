/*
 * Builds the full version constant from a base version and a shared suffix.
 */
using System;

internal static class _XceedVersionInfo
{
  public const string BaseVersion = "5.0";
  /// <summary>
  /// Joined at compile time: "5.0" + ".25228.6150" yields "5.0.25228.6150".
  /// </summary>
  public const string Version = _XceedVersionInfo.BaseVersion + _XceedVersionInfoCommon.BuildRevision;

  public const string PublicKeyToken = "ba83ff368b7563c6";
  public const string PublicKey = _XceedVersionInfoCommon.PublicKey;
}
