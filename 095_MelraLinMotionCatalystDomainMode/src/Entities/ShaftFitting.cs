/*
 * Maps shaft fitting results for a take, one-to-one and keyed by the take's own id, with identity
 * defined by that id.
 */
using System;
using Castle.ActiveRecord;
using MelraLin.DomainModel.Core;
using MelraLin.DomainModel.Entities;

namespace MelraLin.MotionCatalyst.DomainModel.Entities;

[ActiveRecord("ShaftFitting")]
public class ShaftFitting : EntityBaseClass, IEquatable<ShaftFitting>
{
    /// <summary>
    /// Foreign key generation takes this id from the associated Take rather than from an identity
    /// column.
    /// </summary>
    [PrimaryKey(PrimaryKeyType.Foreign, "TakeID")]
    public override int id { get; set; }

    [OneToOne(Cascade = CascadeEnum.SaveUpdate, MapType = typeof(Take))]
    public virtual Take Take { get; set; }

    [Property]
    public virtual ShaftFittingProviderEnum Provider { get; set; }
    [Property]
    public virtual string Shaft { get; set; }

    [Property]
    public virtual double? StaticMass { get; set; }

    [Property]
    public virtual double? LateralSpeed { get; set; }
    [Property]
    public virtual double? PeakLateralSpeed { get; set; }
    [Property]
    public virtual double? PeakLateralTime { get; set; }

    [Property]
    public virtual double? VerticalForce { get; set; }
    [Property]
    public virtual double? PeakForce { get; set; }

    [Property]
    public virtual DateTime LastUpdate { get; set; }
        
    public virtual bool Equals(ShaftFitting? other)
    {
        if (other == null)
        {
            return false;
        }

        if (ReferenceEquals(this, other))
        {
            return true;
        }

        // Equality rests on id alone, so two distinct objects with the same id are equal.
        return id == other.id;
    }

    public override bool Equals(object? obj)
    {
        if (obj == null)
        {
            return false;
        }

        if (ReferenceEquals(this, obj))
        {
            return true;
        }

        // Runtime types must match exactly, so an instance of a derived type never equals a
        // ShaftFitting before ids are even compared.
        if (obj.GetType() != GetType()) return false;

        return Equals((ShaftFitting)obj);
    }
}
