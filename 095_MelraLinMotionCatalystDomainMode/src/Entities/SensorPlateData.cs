/*
 * Maps sensor plate settings one-to-one with HardwareData; its key is the HardwareDataID taken
 * from the linked HardwareData, so both rows share one identifier.
 */
using Castle.ActiveRecord;
using MelraLin.DomainModel.Entities;

namespace MelraLin.MotionCatalyst.DomainModel.Entities;

[ActiveRecord(Lazy = true)]
public class SensorPlateData : EntityBaseClass
{
    [OneToOne]
    public virtual HardwareData? HardwareData { get; set; }

    [PrimaryKey(PrimaryKeyType.Foreign, "HardwareDataID")]
    public override int id { get; set; }

    [Property]
    public virtual int Version { get; set; }

    [Property]
    public virtual double? Gap { get; set; }

    [Property]
    public virtual Guid? DeviceLayoutId { get; set; }
}
