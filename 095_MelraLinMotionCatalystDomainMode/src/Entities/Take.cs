/*
 * Maps one recorded take: its metadata, the student or group session it belongs to, a one-to-one
 * HardwareData with the device recordings, and optional stats, collect and shaft fitting records
 * that cascade all operations with it. The Data setter keeps HardwareData pointing back at the
 * take, so the HardwareData constructor leaves both sides linked. Identity is defined by id, and
 * ToString also walks the hardware's force plates and pressure pads and the bookmarks.
 */
using System.ComponentModel.DataAnnotations.Schema;
using System.Text;
using Castle.ActiveRecord;
using MelraLin.DomainModel.Core;
using MelraLin.DomainModel.Entities;
using NHibernate.Mapping;

namespace MelraLin.MotionCatalyst.DomainModel.Entities;

[ActiveRecord("Take", Lazy = true)]
public class Take : EntityBaseClass, ITakeInfo, IEquatable<Take>
{
    private HardwareData _data;

    /// <summary>
    /// Chains to the parameterless constructor, so Date is set to the current local time before the
    /// hardware link is made.
    /// </summary>
    public Take(HardwareData data) : this()
    {
        Data = data;
        data.Take = this;
    }

    /// <summary>
    /// Inverse with AllDeleteOrphan: each Bookmark writes its own TakeID, removed bookmarks are
    /// deleted, and loaded bookmarks come back ordered by the TimeTicks column.
    /// </summary>
    [HasMany(
        typeof(Bookmark),
        ColumnKey = "TakeID",
        RelationType = RelationType.Set,
        Cascade = ManyRelationCascadeEnum.AllDeleteOrphan,
        Lazy = true,
        BatchSize = 10,
        Inverse = true,
        OrderBy = "TimeTicks")]
    public virtual ICollection<Bookmark> Bookmarks { get; set; } = new List<Bookmark>();

    /// <summary>
    /// Not inverse, so this set writes TakeID for its entries; Delete cascades only the deletion of
    /// the histories with the take, and loading orders them by CreatedAt.
    /// </summary>
    [HasMany(
        typeof(DataVisualsCalibrationHistory),
        ColumnKey = "TakeID",
        RelationType = RelationType.Set,
        Lazy = true,
        Cascade = ManyRelationCascadeEnum.Delete,
        OrderBy = "CreatedAt",
        BatchSize = 10)]
    public virtual ICollection<DataVisualsCalibrationHistory> DataVisualsCalibrationHistories { get; set; } = [];

    /// <summary>
    /// Every take starts dated with the current local time; loading from the Timestamp column
    /// overwrites it.
    /// </summary>
    public Take()
    {
        Date = DateTime.Now;
    }

    [BelongsTo("ClubID", Type = typeof(Club))]
    public virtual Club Club { get; set; }

    [Property]
    public virtual string? Comment { get; set; }

    [OneToOne(Cascade = CascadeEnum.All, MapType = typeof(HardwareData))]
    public virtual HardwareData Data
    {
        get => _data;
        // The back-reference is skipped for null, so clearing Data leaves the old HardwareData
        // still pointing at this take.
        set
        {
            _data = value;
            if (_data != null) _data.Take = this;
        }
    }

    [Property(ColumnType = "Timestamp")]
    public virtual DateTime Date { get; set; }

    [Property]
    public virtual bool Favorite { get; set; }

    /// <summary>
    /// NotFoundBehaviour.Ignore makes a GroupSessionID with no matching row load as null instead of
    /// failing.
    /// </summary>
    [BelongsTo("GroupSessionID", Type = typeof(GroupSession), NotFoundBehaviour = NotFoundBehaviour.Ignore)]
    public virtual GroupSession? GroupSession { get; set; }

    [PrimaryKey(PrimaryKeyType.Identity, "TakeID", Generator = PrimaryKeyType.Identity)]
    public override int id { get; set; }

    [Property]
    public virtual int OnlineID { get; set; }

    [Property]
    public virtual RatingEnum Rating { get; set; }

    /// <summary>
    /// Nullable like GroupSession, and neither link cascades anything from the take.
    /// </summary>
    [BelongsTo("SessionID", Type = typeof(StudentSession))]
    public virtual StudentSession? Session { get; set; }

    [Property]
    public virtual SportEnum SportID { get; set; }

    [Property]
    public virtual ActivityEnum Activity { get; set; }

    [Property]
    public virtual int? ActivityOrder { get; set; }

    [Property("TakeTypeEnum")]
    public virtual TakeTypeEnum TakeType { get; set; }

    [Property]
    public virtual MovementVariationEnum? MovementVariation { get; set; }

    /// <summary>
    /// Same column names as on Student, held on the take's own row.
    /// </summary>
    [Property("CenterOfMassXMm")]
    public virtual int? CenterOfMassXMm { get; set; }

    [Property("CenterOfMassYMm")]
    public virtual int? CenterOfMassYMm { get; set; }

    [Property("CenterOfMassZMm")]
    public virtual int? CenterOfMassZMm { get; set; }

    [Property("FootLengthMm")]
    public virtual int FootLengthMm { get; set; }

    /// <summary>
    /// The property name differs from its UserWeightKg column; the value is in kilograms and stays
    /// null when unknown.
    /// </summary>
    [Property("UserWeightKg")]
    public virtual double? UserWeight { get; set; }

    [Property]
    public virtual long? BeforeTriggerDurationTicks { get; set; }

    [Property]
    public virtual long? AfterTriggerDurationTicks { get; set; }

    /// <summary>
    /// Carries no ActiveRecord mapping attribute, so it is neither saved nor loaded and stays null
    /// after loading.
    /// </summary>
    [NotMapped]
    public virtual Owner? Owner { get; set; }

    [Property("RecordApplicationVersion")]
    public virtual string? RecordApplicationVersion { get; set; }

    [Property("ExportApplicationVersion")]
    public virtual string? ExportApplicationVersion { get; set; }

    [OneToOne(Cascade = CascadeEnum.All, MapType = typeof (TakeStats), Fetch = FetchEnum.Join)] //Cascade.All creates a one-to-one relationship, even if there's no [BelongsTo(...]) on the relation!
    public virtual TakeStats? Stats { get; set; }

    [OneToOne(Cascade = CascadeEnum.All, MapType = typeof (TakeCollect), Fetch = FetchEnum.Join)] //Cascade.All creates a one-to-one relationship, even if there's no [BelongsTo(...]) on the relation!
    public virtual TakeCollect? Collect { get; set; }

    /// <summary>
    /// ShaftFitting takes its key from TakeID, so the two rows share this take's id.
    /// </summary>
    [OneToOne(Cascade = CascadeEnum.All, MapType = typeof(ShaftFitting), Fetch = FetchEnum.Join)] //Cascade.All creates a one-to-one relationship, even if there's no [BelongsTo(...]) on the relation!
    public virtual ShaftFitting? ShaftFitting { get; set; }

    public virtual bool Equals(Take? other)
    {
        if (other == null) return false;

        if (ReferenceEquals(this, other)) return true;

        // Equality rests on id alone, so distinct objects with the same id are equal.
        return id == other.id;
    }

    public override bool Equals(object? obj)
    {
        if (obj == null) return false;

        if (ReferenceEquals(this, obj)) return true;

        // Exact runtime types must match before ids are compared, so an instance of a derived type
        // never equals a plain Take.
        if (obj.GetType() != GetType()) return false;

        return Equals((Take)obj);
    }

    public override string ToString()
    {
        var result = new StringBuilder();

        result.AppendLine(" --- Take object ---");
        result.AppendLine($"Club: {Club}");
        result.AppendLine($"Comment: {Comment}");
        result.AppendLine($"Date: {Date}");
        result.AppendLine($"Favorite: {Favorite}");
        result.AppendLine($"GroupSession: {GroupSession}");
        result.AppendLine($"Id: {id}");
        result.AppendLine($"Online ID: {OnlineID}");
        result.AppendLine($"Rating: {Rating}");
        result.AppendLine($"Session: {Session}");
        result.AppendLine($"Sport ID: {SportID}");
        result.AppendLine($"TakeType: {TakeType}");
        result.AppendLine($"Activity: {Activity}");
        result.AppendLine($"Activity Order: {ActivityOrder}");
        result.AppendLine($"Movement Variation: {MovementVariation}");
        result.AppendLine($"Record Application version: {RecordApplicationVersion}");
        result.AppendLine($"Export Application version: {ExportApplicationVersion}");
        result.AppendLine($"User weight in Kg: {UserWeight}");

        // Reading Data's collections and the bookmarks loads them if they are still lazy; each
        // item's own text follows its count.
        result.AppendLine($" # Force Plates: {Data.ForcePlates.Count}");

        foreach (var forceData in Data.ForcePlates)
        {
            result.AppendLine(forceData.ToString());
        }

        result.AppendLine($" # Pressure Pads: {Data.PressurePads.Count}");

        foreach (var pressureData in Data.PressurePads)
        {
            result.AppendLine(pressureData.ToString());
        }

        result.AppendLine($" # Bookmarks: {Bookmarks.Count}");

        foreach (var bookmark in Bookmarks)
        {
            result.AppendLine(bookmark.ToString());
        }

        return result.ToString();
    }
}
