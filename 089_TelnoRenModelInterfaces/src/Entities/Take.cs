/*
 * Maps one recorded take to the Take table and ties it to its hardware data, bookmarks,
 * calibration history, stats, collect state and shaft fitting. The Data setter links hardware data
 * in both directions, and bookmarks go in through SetBookmarks, which orders them first. The
 * one-to-one children use the take's generated id as their own key. Equality rests on that id
 * alone, and ToString dumps the main fields plus every force plate, pressure pad and bookmark.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using System.Text;
using Castle.ActiveRecord;
using MelraLin.DomainModel.Core;
using MelraLin.MotionCatalyst.DomainModel.Entities;
using TelnoRen.Model.Interfaces.Analysis.Bookmarks;

namespace TelnoRen.Model.Interfaces.Entities;

[ActiveRecord("Take", Lazy = true)]
public class Take : EntityBaseClass, ITakeInfo, IEquatable<Take>
{
    private HardwareData _data;

    /// <summary>
    /// Chains to the parameterless constructor first so that Date is stamped. It then hands the
    /// hardware data to the Data setter, which points that data's Take back at this instance.
    /// </summary>
    public Take(HardwareData data)
        : this()
    {
        Data = data;
        data.Take = this;
    }

    /// <summary>
    /// With Inverse = true, the bookmark side of the relation writes the TakeID column.
    /// AllDeleteOrphan deletes any bookmark dropped from this collection when the session flushes,
    /// and rows load ordered by TimeTicks.
    /// </summary>
    [HasMany(typeof(Bookmark), ColumnKey = "TakeID", RelationType = RelationType.Set,
        Cascade = ManyRelationCascadeEnum.AllDeleteOrphan, Lazy = true, BatchSize = 10, Inverse = true, OrderBy = "TimeTicks")]
    public virtual ICollection<Bookmark> Bookmarks { get; set; } = new List<Bookmark>();

    /// <summary>
    /// Cascade Delete removes the take's calibration history rows when the take is deleted, but
    /// saving the take does not save new entries.
    /// </summary>
    [HasMany(typeof(DataVisualsCalibrationHistory), ColumnKey = "TakeID", RelationType = RelationType.Set,  Cascade = ManyRelationCascadeEnum.Delete, Lazy = true, BatchSize = 10, OrderBy = "CreatedAt")]
    public virtual ICollection<DataVisualsCalibrationHistory> DataVisualsCalibrationHistories { get; set; } = new List<DataVisualsCalibrationHistory>();

    public Take()
    {
        // Local clock time at construction; a take loaded from the database gets its stored value
        // set over it.
        Date = DateTime.Now;
    }

    [BelongsTo("ClubID", Type = typeof(Club))]
    public virtual Club Club { get; set; }

    [Property]
    public virtual string Comment { get; set; }

    [OneToOne(Cascade = CascadeEnum.All, MapType = typeof(HardwareData))]
    public virtual HardwareData Data
    {
        get => _data;
        // Keeps both ends of the one-to-one in step: assigning hardware data sets that data's Take
        // to this take. Assigning null clears only this side, and the previous HardwareData keeps
        // its back-reference.
        set
        {
            _data = value;
            if (_data != null)
            {
                _data.Take = this;
            }
        }
    }

    [Property(ColumnType = "Timestamp")]
    public virtual DateTime Date { get; set; }

    [Property]
    public virtual bool Favorite { get; set; }

    /// <summary>
    /// With NotFoundBehaviour.Ignore, a GroupSessionID that has no matching row loads as a null
    /// GroupSession instead of failing.
    /// </summary>
    [BelongsTo("GroupSessionID", Type = typeof(GroupSession), NotFoundBehaviour = NotFoundBehaviour.Ignore)]
    public virtual GroupSession GroupSession { get; set; }

    /// <summary>
    ///     Unique ID.
    ///     These IDs are assigned by the database automatically.
    /// </summary>
    [PrimaryKey(PrimaryKeyType.Identity, "TakeID", Generator = PrimaryKeyType.Identity)]
    public override int id { get; set; }

    [Property]
    public virtual int OnlineID { get; set; }

    [Property]
    public virtual RatingEnum Rating { get; set; }

    [BelongsTo("SessionID", Type = typeof(StudentSession))]
    public virtual StudentSession Session { get; set; }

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

    [Property("CenterOfMassXMm")]
    public virtual int? CenterOfMassXMm { get; set; }

    [Property("CenterOfMassYMm")]
    public virtual int? CenterOfMassYMm { get; set; }

    [Property("CenterOfMassZMm")]
    public virtual int? CenterOfMassZMm { get; set; }

    [Property("FootLengthMm")]
    public virtual int FootLengthMm { get; set; }

    /// <summary>
    ///     This is the user weight in Kg.
    /// </summary>
    [Property("UserWeightKg")]
    public virtual double? UserWeight { get; set; }

    [Property]
    public virtual long? BeforeTriggerDurationTicks { get; set; }

    [Property]
    public virtual long? AfterTriggerDurationTicks { get; set; }

    /// <summary>
    /// Not persisted: the property carries no ActiveRecord mapping, only the data-annotations
    /// NotMapped marker.
    /// </summary>
    [NotMapped]
    public virtual Owner Owner { get; set; }

    public virtual BookmarkList GetBookmarks()
    {
        return new BookmarkList(Bookmarks);
    }

    /// <summary>
    /// Refills the existing mapped collection in place rather than assigning a new one. Any old
    /// bookmark left out of the new list becomes an orphan and is deleted through the
    /// AllDeleteOrphan cascade.
    /// </summary>
    public virtual void SetBookmarks(BookmarkList bookmarks)
    {
        // Enforce bookmark timeline ordering when setting bookmarks.
        bookmarks.EnforceTimeOrderMatchesIndices();
        Bookmarks.Clear();
        foreach (var b in bookmarks)
        {
            Bookmarks.Add(b);
        }
    }

    [Property("RecordApplicationVersion")]
    public virtual string RecordApplicationVersion { get; set; }
    
    [Property("ExportApplicationVersion")]
    public virtual string ExportApplicationVersion { get; set; }

    /// <summary>
    /// Fetch Join loads the stats row in the same query as the take, and Cascade All saves and
    /// deletes it with the take. Collect and ShaftFitting below are mapped the same way.
    /// </summary>
    [OneToOne(Cascade = CascadeEnum.All, MapType = typeof(TakeStats), Fetch = FetchEnum.Join)]
    public virtual TakeStats Stats { get; set; }

    [OneToOne(Cascade = CascadeEnum.All, MapType = typeof(TakeCollect), Fetch = FetchEnum.Join)]
    public virtual TakeCollect Collect { get; set; }
    
    [OneToOne(Cascade = CascadeEnum.All, MapType = typeof(ShaftFitting), Fetch = FetchEnum.Join)]
    public virtual ShaftFitting ShaftFitting { get; set; }

    #region Equals()

    /// <summary>
    /// Identity is the database id, so two unsaved takes that both still hold the default id 0
    /// compare equal.
    /// </summary>
    public virtual bool Equals(Take other)
    {
        if (other == null)
        {
            return false;
        }

        if (ReferenceEquals(this, other))
        {
            return true;
        }

        return id == other.id;
    }

    public override bool Equals(object obj)
    {
        if (obj == null)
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

        return Equals((Take)obj);
    }

    #endregion
    
    public override string ToString()
    {
        var stringBuilder = new StringBuilder();

        stringBuilder.AppendLine(" --- Take object ---");
        stringBuilder.AppendLine($"Club: {Club}");
        stringBuilder.AppendLine($"Comment: {Comment}");
        stringBuilder.AppendLine($"Date: {Date}");
        stringBuilder.AppendLine($"Favorite: {Favorite}");
        stringBuilder.AppendLine($"GroupSession: {GroupSession}");
        stringBuilder.AppendLine($"Id: {id}");
        stringBuilder.AppendLine($"Online ID: {OnlineID}");
        stringBuilder.AppendLine($"Rating: {Rating}");
        stringBuilder.AppendLine($"Session: {Session}");
        stringBuilder.AppendLine($"Sport ID: {SportID}");
        stringBuilder.AppendLine($"TakeType: {TakeType}");
        stringBuilder.AppendLine($"Activity: {Activity}");
        stringBuilder.AppendLine($"Activity Order: {ActivityOrder}");
        stringBuilder.AppendLine($"Movement Variation: {MovementVariation}");
        stringBuilder.AppendLine($"Record Application version: {RecordApplicationVersion}");
        stringBuilder.AppendLine($"Export Application version: {ExportApplicationVersion}");
        stringBuilder.AppendLine($"User weight in Kg: {UserWeight}");

        // Requires Data to be set, because the force plate and pressure pad counts are read
        // straight from it.
        stringBuilder.AppendLine($" # Force Plates: {Data.ForcePlates.Count}");

        foreach (var fp in Data.ForcePlates)
        {
            stringBuilder.AppendLine(fp.ToString());
        }

        stringBuilder.AppendLine($" # Pressure Pads: {Data.PressurePads.Count}");

        foreach (var pp in Data.PressurePads)
        {
            stringBuilder.AppendLine(pp.ToString());
        }

        stringBuilder.AppendLine($" # Bookmarks: {Bookmarks.Count}");
        foreach (var bm in Bookmarks)
        {
            stringBuilder.AppendLine(bm.ToString());
        }

        return stringBuilder.ToString();
    }
}
