/// <summary>
/// Holds build constants; BuildRevision is a dot, Build, a dot and Revision with a trailing 0, so
/// BaseVersion followed by BuildRevision equals _XceedVersionInfo.Version.
/// </summary>
internal static class _XceedVersionInfoCommon
{
  public const string Build = "23158";
  public const string Revision = "1451";
  public const string BuildRevision = ".23158.14510";
  public const string PublicKey = "002400000480000094000000060200000024000052534131000400000100010071E9D3E8FB4B521B04EA8F76D94C5FE657793FF51E88DD9DD1AD6D056525454770A74B63478A1B63ED2AD979E65BEE25DE44BA686242CE430F0C7DF1475C18BEB5467555F740961A969E5E411CA4567C73B471F32815041356C9A106309D46EF9F232CB4BB0B0746475B5DB8CE1D4FCF17D99A80A0F7205DFD03D43B109583C2";
}
