/*
 * Compile-time constants for assembly versioning; Version joins BaseVersion with a build revision
 * kept in another class.
 */
using System;

internal static class _XceedVersionInfo
{
  public const string BaseVersion = "4.5";
  public const string Version = BaseVersion + _XceedVersionInfoCommon.BuildRevision;
  public const string PublicKeyToken = "ba83ff368b7563c6";
  public const string PublicKey = _XceedVersionInfoCommon.PublicKey;
}
