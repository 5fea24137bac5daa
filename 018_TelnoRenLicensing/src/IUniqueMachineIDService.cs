/*
 * Exposes a machine identifier as two read-only strings, one marked raw.
 */
namespace TelnoRen.Licensing
{
    public interface IUniqueMachineIDService
    {
        string UniqueMachineIdentifier { get; }
        string UniqueMachineIdentifierRaw { get; }
    }
}
