/*
 * Maps a take's analysis results to the AnalysisData table through ActiveRecord, loaded eagerly
 * because the class is not lazy. The row shares its key with its Take. PhaseInfo stores one
 * TimeInterval per SwingPhases value in a child table keyed by AnalysisDataID, and Clear empties
 * that map in place.
 */
using Castle.ActiveRecord;
using System.Collections.Generic;
using TelnoRen.Common.Interfaces;

using TelnoRen.Common;
using TelnoRen.Common.FileSystem;
using TelnoRen.Collect.Interfaces;
using TelnoRen.DALRETIX.Common;
using TelnoRen.Model.Common.GameEntities;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Common;
using TelnoRen.Persistence.ActiveRecord.CustomCollections;
using TelnoRen.Persistence.ActiveRecord.EntityBase;

namespace TelnoRen.Model.Persistence.DB.Entities
{
    /// <summary>
    /// Entity for analysis data storage.
    /// </summary>
    /// <remarks>
    /// This is required for NHibernate to be able to do the object/dictionary mapping of NHibernate-understandable data structures.
    /// </remarks>
    [ActiveRecord("AnalysisData", Lazy = false)]
    public class AnalysisData : 
        EntityBaseClass<AnalysisData>,
        IAnalysisData
    {
        #region Private member variables
        /// <summary>
        /// Starts as an empty dictionary, so a new entity can take phases before it is ever saved
        /// or loaded.
        /// </summary>
        private IDictionary<SwingPhases, TimeInterval> _phaseInfo = new Dictionary<SwingPhases, TimeInterval>();
        #endregion

        #region Constructors
        public AnalysisData()
        {
        } //NH requires empty constructor

        public AnalysisData(IAnalysisData data)
        {
        }
        #endregion

        #region Database properties
        /// <summary>
        /// Foreign key generation takes the id from the associated Take, so Take must be set before
        /// the first save.
        /// </summary>
        [PrimaryKey(PrimaryKeyType.Foreign, "TakeID")]
        public virtual int id               //The primary key is actually shared/mapped from the Take
        {
            get; set;
        }
        #endregion

        #region Relational
        /// <summary>
        /// Saving or updating this entity also saves or updates its Take.
        /// </summary>
        [OneToOne(Cascade=CascadeEnum.SaveUpdate, MapType=typeof(Take))]        
        public virtual ITake Take
        {
            get; set;
        }

        /// <summary>
        /// Stored as a map: the SwingPhases key goes in the SwingPhase column and each value is a
        /// TimeInterval element, so there is at most one interval per phase. Removing an entry
        /// deletes its row.
        /// </summary>
        [HasMany(Index="SwingPhase", Element = "TimeInterval", IndexType = "TelnoRen.DALRETIX.Common.SwingPhases, TelnoRen.DALRETIX.Common", ColumnKey = "AnalysisDataID"
            , ElementType = typeof(TimeInterval), Cascade = ManyRelationCascadeEnum.AllDeleteOrphan, Lazy = true, BatchSize = 8)]

        public virtual IDictionary<SwingPhases, TimeInterval> PhaseInfo
        {
            get
            {
                return _phaseInfo;
            }
            set { _phaseInfo = value; }
        }
        #endregion

        #region Public methods

        public virtual void Clear()
        {
            if (PhaseInfo != null) PhaseInfo.Clear();
        }
        #endregion //Public methods
    }
}
