/*
 * Pairs a Take entity with the TakeData read for it and reports which kinds of samples that data
 * contains.
 */
using MelraLin.MotionCatalyst.DomainModel.Entities.Takes;
using TelnoRen.Model.Interfaces.Wrappers;

namespace TelnoRen.Model.Wrappers;

public sealed class TakeWithData : IEquatable<TakeWithData>, ITakeWithData
{
    public TakeWithData(Take entity, TakeData dataFromFiles)
    {
        DataFromFiles = dataFromFiles ?? throw new ArgumentNullException(nameof(dataFromFiles));
        Entity = entity ?? throw new ArgumentNullException(nameof(entity));
    }

    public TakeData DataFromFiles { get; }

    public Take Entity { get; }

    public int Id => Entity.Id;

    public bool HasForceData()
    {
        return DataFromFiles.ForceDataList.Count > 0;
    }

    public bool HasPressureData()
    {
        return DataFromFiles.PressureDataList.Count > 0;
    }

    public bool HasCoPDistributionData()
    {
        // True when at least one force or pressure sample exists; no force samples and 4 pressure
        // samples gives true.
        return HasForceData() || HasPressureData();
    }

    public bool Equals(TakeWithData? other)
    {
        if (ReferenceEquals(null, other))
        {
            return false;
        }

        if (ReferenceEquals(this, other))
        {
            return true;
        }

        // Equal only when the entities are equal and both hold the very same TakeData instance.
        // Two separately loaded but identical TakeData objects compare unequal.
        return Entity.Equals(other.Entity) && ReferenceEquals(DataFromFiles, other.DataFromFiles);
    }

    public override bool Equals(object? obj)
    {
        if (ReferenceEquals(null, obj))
        {
            return false;
        }

        if (ReferenceEquals(this, obj))
        {
            return true;
        }

        if (obj.GetType() != GetType())
        {
            return false;
        }

        return Equals((TakeWithData)obj);
    }

    public override int GetHashCode()
    {
        // Hashes only the entity, which stays consistent with Equals because equal objects always
        // have equal entities.
        return Entity.GetHashCode();
    }

    public static bool operator ==(TakeWithData? left, TakeWithData? right)
    {
        // object.Equals handles null on either side and then calls the overridden Equals, so two
        // null operands compare equal.
        return Equals(left, right);
    }

    public static bool operator !=(TakeWithData? left, TakeWithData? right)
    {
        return !Equals(left, right);
    }
}
