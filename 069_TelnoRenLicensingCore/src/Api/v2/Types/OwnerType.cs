/*
 * Who owns a licence. Zero means undefined.
 */
namespace TelnoRen.Licensing.Core.Api.v2.Types
{
    public enum OwnerType
    {
        Undefined = 0,
        Customer = 1,
        Partner = 2,
        Internal = 3
    }
}
