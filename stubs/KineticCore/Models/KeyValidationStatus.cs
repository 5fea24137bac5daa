// Stand-in for KineticCore: outcome of the SDK's licence key validation.
namespace KineticCore.Models
{
    public enum KeyValidationStatus
    {
        Success,
        ValidationUnavailable,
    }
}
