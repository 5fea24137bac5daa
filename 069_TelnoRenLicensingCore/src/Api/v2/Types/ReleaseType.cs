/*
 * The kind of a release. Zero means undefined.
 */
namespace TelnoRen.Licensing.Core.Api.v2.Types
{
    public enum ReleaseType
    {
        Undefined = 0,
        Release = 1,
        Beta = 2,
    }
}
