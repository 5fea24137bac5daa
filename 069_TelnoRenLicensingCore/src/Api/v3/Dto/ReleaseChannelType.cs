/*
 * The release channel. Stable is 0, so it is the default when no value is given.
 */
namespace TelnoRen.Licensing.Core.Api.v3.Dto
{
    public enum ReleaseChannelType
    {
        Stable = 0,
        Beta = 1,
        Alpha = 2,
    }
}
