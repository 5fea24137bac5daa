/*
 * Pairs a Take entity with the TakeData loaded from its files. Two wrappers are equal only when
 * their entities are equal and they hold the very same TakeData instance. The hash uses the entity
 * alone, so equal wrappers always hash alike.
 */
using MelraLin.MotionCatalyst.DomainModel.Entities;
using TelnoRen.Model.Interfaces.Entities.Wrappers;

namespace TelnoRen.Model.Entities.Wrappers;

public sealed class TakeWithData : IEquatable<TakeWithData>, ITakeWithData
{
    public TakeWithData(Take entity, TakeData dataFromFiles)
    {
        // Both arguments are required; a null for either throws at construction.
        DataFromFiles = dataFromFiles ?? throw new ArgumentNullException(nameof(dataFromFiles));
        Entity = entity ?? throw new ArgumentNullException(nameof(entity));
    }

    public TakeData  DataFromFiles { get; }

    public Take Entity { get; }

    public int       id            => Entity.id;

    /// <summary>
    /// True when at least one force record was loaded from the files; the pressure check below
    /// works the same way.
    /// </summary>
    public     bool HasForceData()    => DataFromFiles.ForceDataList.Count > 0;
    public     bool HasPressureData() => DataFromFiles.PressureDataList.Count > 0;

    public bool Equals(TakeWithData? other)
    {
        if (other is null)
            return false;
        if (ReferenceEquals(this, other))
            return true;

        // TakeData is compared by reference, so two wrappers around equal takes whose data was
        // loaded separately are not equal.
        return Entity.Equals(other.Entity) && ReferenceEquals(DataFromFiles, other.DataFromFiles);
    }

    public override bool Equals(object? obj)
    {
        if (obj is null)
            return false;
        if (ReferenceEquals(this, obj))
            return true;
        if (obj.GetType() != GetType())
            return false;

        return Equals((TakeWithData)obj);
    }

    public override int GetHashCode() => Entity.GetHashCode();

    /// <summary>
    /// The static object.Equals returns true for two nulls and false for one null, then calls the
    /// virtual Equals.
    /// </summary>
    public static bool operator ==(TakeWithData? left, TakeWithData? right) => Equals(left, right);

    public static bool operator !=(TakeWithData? left, TakeWithData? right) => !Equals(left, right);
}
