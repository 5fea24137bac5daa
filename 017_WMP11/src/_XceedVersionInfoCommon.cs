/*
 * Keeps the build and revision numbers as separate constants and builds the full version string
 * from them at compile time. Its public key string has the same pieces as the one in
 * _XceedVersionInfo.
 */
using System;

internal static class _XceedVersionInfoCommon
{
  public const string Build = "25228";
  public const string Revision = "6150";
  /// <summary>
  /// Repeats the Build and Revision literals instead of referencing those constants, so changing
  /// Build or Revision alone leaves BuildRevision and Version unchanged.
  /// </summary>
  public const string BuildRevision = ".25228" + ".6150";
  public const string PublicKey = "002400000480"+
                                  "00009400000006"+
                                  "0200000024000"+
                                  "052534131000400"+
                                  "0001000100"+
                                  "71E9D3E8FB4B521B04EA8F7"+
                                  "6D94C5FE65"+
                                  "7793FF51E8"+
                                  "8DD9DD1AD"+
                                  "6D056525454770A7"+
                                  "4B63478A1B63ED2A"+
                                  "D979E65BEE25D"+
                                  "E44BA686242CE430"+
                                  "F0C7DF1475C18BEB5467555F740961A969E5E411CA45"+
                                  "67C73B471F32815041356C"+
                                  "9A106309D46E"+
                                  "F9F232CB4BB0B07"+
                                  "46475B5DB8CE1D4"+
                                  "FCF17D99A8"+
                                  "0A0F7205D"+
                                  "FD03D43B1095"+
                                  "83C2";

  public const string BaseVersion = "5.0";
  /// <summary>
  /// Traced: "5.0" + ".25228.6150" gives "5.0.25228.6150", the same text as
  /// _XceedVersionInfo.Version.
  /// </summary>
  public const string Version = BaseVersion + BuildRevision;
}
