/*
 * Central record of one captured take, tying it to its hardware data, statistics, collection
 * status, bookmarks and calibration history. A take links to a club, a group session and a student
 * session through independent nullable keys, so the entity allows either session, both or neither.
 * HardwareData and ApplicationVersion start as new instances. TakeStats and TakeCollect use the
 * take's Id as their own key. Handedness resolves from HandednessOverride first, then from
 * Data.IsLeftHanded.
 */
using MelraLin.DomainModel.Core;
using MelraLin.MotionCatalyst.DomainModel.Entities.Bookmarks;
using MelraLin.MotionCatalyst.DomainModel.Entities.DataVisuals;
using MelraLin.MotionCatalyst.DomainModel.Entities.Golf;
using MelraLin.MotionCatalyst.DomainModel.Entities.Owners;
using MelraLin.MotionCatalyst.DomainModel.Entities.Sessions;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using MelraLin.MotionCatalyst.DomainModel.Protocol;
using UnitsNet;

namespace MelraLin.MotionCatalyst.DomainModel.Entities.Takes
{
    public class Take
    {
        [Key]
        public int Id { get; set; }

        public int? ClubId { get; set; }

        [ForeignKey("ClubId")]
        public virtual Club Club { get; set; }

        public DateTime Date { get; set; } = DateTime.Now;

        public string Comment { get; set; }

        /// <summary>
        /// Starts as a new HardwareData, whose Id doubles as the foreign key back to this take.
        /// </summary>
        public virtual HardwareData Data { get; set; } = new HardwareData();

        public bool Favorite { get; set; }

        public int? GroupSessionId { get; set; }

        [ForeignKey("GroupSessionId")]
        public virtual SessionGroup GroupSession { get; set; }

        public int OnlineID { get; set; }

        public RatingEnum Rating { get; set; }

        public int? SessionId { get; set; }

        [ForeignKey("SessionId")]
        public virtual SessionStudent Session { get; set; }

        public ApplicationVersion ApplicationVersion { get; set; } = new ApplicationVersion();

        public SportEnum SportID { get; set; }

        public ActivityEnum Activity { get; set; }

        public int? ActivityOrder { get; set; }

        public TakeTypeEnum Type { get; set; }

        public MovementVariationEnum? MovementVariation { get; set; }

        public CenterOfMass CenterOfMass { get; set; }

        /// <summary>
        /// A non-nullable quantity, unlike UserWeight, so an unset take holds the quantity's
        /// default value here.
        /// </summary>
        public Length FootLength { get; set; }

        public Mass? UserWeight { get; set; }

        public TriggerDuration TriggerDuration { get; set; }

        /// <summary>
        /// Owner's type is marked NotMapped, which keeps this property out of the stored model.
        /// </summary>
        public Owner Owner { get; set; }

        public virtual TakeStats Stats { get; set; }

        public virtual TakeCollect Collect { get; set; }

        public virtual ICollection<Bookmark> Bookmarks { get; set; } = new List<Bookmark>();

        public virtual ICollection<DataVisualsCalibrationHistory> DataVisualsCalibrationHistories { get; set; } = new List<DataVisualsCalibrationHistory>();

        public virtual ShaftFitting ShaftFitting { get; set; }

        public Guid? StationId { get; set; }

        /// <summary>
        /// This property and WildcardMatchUsed are NotMapped, so they live only in memory and are
        /// lost when the take is reloaded.
        /// </summary>
        [NotMapped]
        public string PlateAssignmentConfidence { get; set; }

        [NotMapped]
        public bool WildcardMatchUsed { get; set; }

        [NotMapped]
        public bool IsLeftHanded => Data.IsLeftHanded;

        public Handedness? HandednessOverride { get; set; }

        [NotMapped]
        public Handedness ResolvedHandedness =>
            HandednessOverride ?? (IsLeftHanded ? Handedness.Left : Handedness.Right);
    }
}
