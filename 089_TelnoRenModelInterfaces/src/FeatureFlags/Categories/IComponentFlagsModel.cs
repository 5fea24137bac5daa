/*
 * Exposes a single component flag as a boolean stream.
 */
namespace TelnoRen.Model.Interfaces.FeatureFlags.Categories;

public interface IComponentFlagsModel : IFlagsModel, IDisposable
{
    IObservable<bool> KCS { get; }
}
