/*
 * Sets assembly-wide attributes: not COM visible, not CLS compliant, neutral resources in English,
 * and a fixed GUID. Internals are exposed to a strong-named test assembly. It also defines version
 * constants built from the shared common values.
 */
using System;
using System.Security;
using System.Security.Permissions;
using System.Resources;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

[assembly: ComVisible(false)]
[assembly: CLSCompliant(false)]
[assembly: NeutralResourcesLanguageAttribute("en")]
[assembly: Guid("1F8EE379-3D61-437d-9BE3-CCFE9DAC3BFB")]
[assembly: InternalsVisibleToAttribute("XceedVersionTest, PublicKey=002400000480000094000000060200000024000052534131000400000100010071E9D3E8FB4B521B04EA8F76D94C5FE657793FF51E88DD9DD1AD6D056525454770A74B63478A1B63ED2AD979E65BEE25DE44BA686242CE430F0C7DF1475C18BEB5467555F740961A969E5E411CA4567C73B471F32815041356C9A106309D46EF9F232CB4BB0B0746475B5DB8CE1D4FCF17D99A80A0F7205DFD03D43B109583C2")]

internal static class _XceedVersionInfo
{
  public const string BaseVersion = "4.5";
  /// <summary>
  /// A compile-time concatenation, so "4.5" plus ".23158.14510" gives "4.5.23158.14510".
  /// </summary>
  public const string Version = BaseVersion + _XceedVersionInfoCommon.BuildRevision;
  /// <summary>
  /// Token given as a literal, separate from the public key below.
  /// </summary>
  public const string PublicKeyToken = "ba83ff368b7563c6";
  /// <summary>
  /// Reuses the shared key so both classes expose one value.
  /// </summary>
  public const string PublicKey = _XceedVersionInfoCommon.PublicKey;
}
