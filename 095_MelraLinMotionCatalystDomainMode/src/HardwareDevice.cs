/*
 * Contracts for system components that report availability as an observable bool and start
 * initialization, and for sensor plates with a name, warnings and equality.
 */
using static MelraLin.MotionCatalyst.DomainModel.Utils.Warning;

namespace MelraLin.MotionCatalyst.DomainModel;

public interface ISystemComponent
{
    public IObservable<bool> IsAvailable { get; }
    public void StartInitialization();
}

public interface ISensorPlateDevice : IEquatable<ISensorPlateDevice>
{
    public string GetName();
    IReadOnlyCollection<Utils.Warning> Warnings { get; }
    public void AddWarning(string text, Utils.WarningTypeEnum type, bool critical = false);
}
