/*
 * Names balance plate versions, with Unknown as the default zero value.
 */
namespace TelnoRen.Model.Collect
{
    public enum BalancePlateVersionEnum
    {
        Unknown,
        BP2,
        BP3,
        BP3s,
        BP3XL,
    }
}
