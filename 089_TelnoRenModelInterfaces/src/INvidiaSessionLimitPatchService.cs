/*
 * Offers a single call that makes sure the session limit patch is in place.
 */
namespace TelnoRen.Model.Interfaces;

public interface INvidiaSessionLimitPatchService
{
    void EnsureApplied();
}
