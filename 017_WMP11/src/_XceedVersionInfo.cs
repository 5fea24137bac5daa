/*
 * Holds compile-time version constants: a base version, a full four-part version, a public key
 * token and a hex public key string.
 */
using System;

internal static class _XceedVersionInfo
{
  public const string BaseVersion = "5.0";
  /// <summary>
  /// Equals BaseVersion followed by the Build and Revision values in _XceedVersionInfoCommon, but
  /// it is written as one literal, so it must be edited by hand to stay in step with them.
  /// </summary>
  public const string Version = "5.0.25228.6150";
  public const string PublicKeyToken = "ba83ff368b7563c6";
  /// <summary>
  /// The pieces are concatenated constant literals, so the compiler folds them into a single string
  /// constant with no runtime cost.
  /// </summary>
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
}
