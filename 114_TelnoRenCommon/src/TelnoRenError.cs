/*
 * Error codes; the only member is 1, so the default zero matches none.
 */
namespace TelnoRen.Common
{
    public enum TelnoRenError
    {
        CATMAN_ERROR = 1
    }
}
