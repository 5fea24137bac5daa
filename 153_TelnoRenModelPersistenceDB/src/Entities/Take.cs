/*
 * Persistent take record that owns its HardwareData and AnalysisData through cascading one-to-one
 * links and belongs to a session, a group session and a club. Most scalar properties are written
 * through the base class SetValue. The Data and Analysis setters also set the child's Take
 * back-reference, so the child can be saved with the shared link. Building a take from
 * HardwareData stamps the current time and attaches a new, empty analysis.
 */
using System;
using Castle.ActiveRecord;
using TelnoRen.Model.Interfaces;
using TelnoRen.Persistence.ActiveRecord.EntityBase;

namespace TelnoRen.Model.Persistence.DB.Entities
{
    [ActiveRecord("Take", Lazy = true)]
    public class Take : EntityBaseClass<Take>, ITake
    {
        private IAnalysisData _analysis;
        private IClub _club;
        private string _comment;
        private IHardwareData _data;
        private DateTime _date;
        private bool _favorite;
        private RatingEnum _rating;
        private TakeTypeEnum _takeType;

        /// <summary>
        /// Runs the parameterless constructor first, so Date holds the local creation time before
        /// the data and analysis are attached.
        /// </summary>
        public Take(HardwareData data) : this()
        {
            Data = data;
            data.Take = this;
            Analysis = new AnalysisData();
        }

        public Take()
        {
            Date = DateTime.Now;
        }


        [Property]
        public virtual bool Favorite
        {
            get { return _favorite; }
            set { SetValue(ref _favorite, value); }
        }

        [PrimaryKey(PrimaryKeyType.Identity, "TakeID", Generator = PrimaryKeyType.Identity)]
        public virtual int id { get; set; }

        /// <summary>
        /// The SaveUpdate cascade means saving a take also saves or updates the referenced session;
        /// deletes are not cascaded to it.
        /// </summary>
        [BelongsTo("SessionID", Type = typeof (Session), Cascade = CascadeEnum.SaveUpdate)]
        public virtual ISession Session { get; set; }

        [BelongsTo("ClubID", Type = typeof (Club), Cascade = CascadeEnum.SaveUpdate)]
        public virtual IClub Club
        {
            get { return _club; }
            set { SetValue(ref _club, value); }
        }

        [BelongsTo("GroupSessionID", Type = typeof (GroupSession), Cascade = CascadeEnum.SaveUpdate)]
        public virtual ISession GroupSession { get; set; }


        [Property]
        public virtual string Comment
        {
            get { return _comment; }
            set { SetValue(ref _comment, value); }
        }

        /// <summary>
        /// Stored with the Timestamp column type; the constructor fills it from DateTime.Now, which
        /// is local time.
        /// </summary>
        [Property(ColumnType = "Timestamp")]
        public virtual DateTime Date
        {
            get { return _date; }
            set { SetValue(ref _date, value); }
        }

        [Property("TakeTypeEnum")]
        public virtual TakeTypeEnum TakeType
        {
            get { return _takeType; }
            set { SetValue(ref _takeType, value); }
        }

        [Property]
        public virtual RatingEnum Rating
        {
            get { return _rating; }
            set { SetValue(ref _rating, value); }
        }

        [OneToOne(Cascade = CascadeEnum.All, MapType = typeof (HardwareData))]
        public virtual IHardwareData Data
        {
            get { return _data; }
            set
            {
                _data = value;
                if (value is HardwareData)
                {
                    (value as HardwareData).Take = this;
                }
            }
        }

        /// <summary>
        /// Fetch select loads the analysis with a separate query instead of a join.
        /// </summary>
        [OneToOne(Cascade = CascadeEnum.All, MapType = typeof (AnalysisData), Fetch = FetchEnum.Select)]
        public virtual IAnalysisData Analysis
        {
            get { return _analysis; }
            set
            {
                _analysis = value;
                if (value is AnalysisData)
                {
                    (value as AnalysisData).Take = this;
                }
            }
        }


        /// <summary>
        /// Returns quietly when there is no hardware data. Otherwise Data must be a HardwareData,
        /// since the cast throws InvalidCastException for any other implementation.
        /// </summary>
        public virtual void DeleteFiles()
        {
            if (Data == null)
            {
                return;
            }

            ((HardwareData) Data).DeleteFiles();
        }
    }
}
