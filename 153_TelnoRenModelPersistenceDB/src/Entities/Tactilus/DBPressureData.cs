/*
 * Maps pressure readings to two ActiveRecord tables: each DBPressureSample row holds one
 * timestamped grid of integer cell values with its cell spacing, and each DBPressureData row owns
 * a bag of samples and shares its key with a HardwareData record. Samples enter through AddData,
 * which keeps at most 500 by dropping the oldest. Import and AddDataRange copy samples from
 * another IPressureData into new DBPressureSample objects and feed them through AddData, so the
 * cap holds for them too. AddData and AddDataRange lock on the Samples collection through
 * DataLock.
 */
using Castle.ActiveRecord;
using TelnoRen.Collect.Interfaces;
using TelnoRen.Common.Units;
using TelnoRen.Persistence.ActiveRecord.CustomCollections;
using  TelnoRen.Model.Common;
using System;
using System.Collections.Generic;

namespace TelnoRen.Model.Persistence.DB.Entities.Tactilus
{
    [ActiveRecord("PressureData_Samples", Lazy = true)]
    public class DBPressureSample : ActiveRecordBase<DBPressureSample>, IPressureSample
    {

        /// <summary>
        /// Copies the three values from any IPressureSample; a null source leaves default fields,
        /// which read back as zero cell spacing.
        /// </summary>
        public DBPressureSample(IPressureSample sample)
        {
            if (sample != null)
            {
                Data = sample.Data;
                TimeStamp = sample.TimeStamp;
                CellSpacing = sample.CellSpacing;
            }
        }

        public DBPressureSample()
        { }
       

        [PrimaryKey(PrimaryKeyType.Identity, "PressureSampleID", Generator = PrimaryKeyType.Identity)]
        public virtual int id
        { get; set; }

        [BelongsTo("PressureDataID")]
        public virtual DBPressureData PressureData
        { get; set;   }

        [Property]
        public virtual TimeSpan TimeStamp
        { get; set; }

        [Property]
        public virtual int[,] Data
        { get; set;  }

        /// <summary>
        /// Not mapped itself: the spacing is stored as the two meter columns below and rebuilt on
        /// each read, so a value set here goes through meters.
        /// </summary>
        public virtual SIDistance2D CellSpacing
        { 
            get {
                return SIDistance2D.FromMeters(CellSpacingMetersX, CellSpacingMetersY);
            } 
            set {
                CellSpacingMetersX = value.X.Meters;
                CellSpacingMetersY = value.Y.Meters;
            }
        }

        [Property]
        public virtual double CellSpacingMetersX { get; set; }
        [Property]
        public virtual double CellSpacingMetersY { get; set; }
    }


    [ActiveRecord("PressureData", Lazy=true)]
    public class DBPressureData : ActiveRecordBase<DBPressureData>, IPressureData
    {
        /// <summary>
        /// Upper bound on held samples; once it is reached, AddData evicts from the front.
        /// </summary>
        const int m_PressureDataBufferSize = 500;

        /// <summary>
        /// Starts as an in-memory thread-safe list, so samples can be added before the record is
        /// saved; the private Samples setter lets the mapping replace it.
        /// </summary>
        private IListCollection<IPressureSample> m_PressureSamples = new TransientThreadSafeListCollection<IPressureSample>();

        public DBPressureData()
        { }

        public DBPressureData(IPressureData data) : this()
        {
            Import(data);
        }

        /// <summary>
        /// Replaces the current contents. Because each copy goes through AddData, importing 600
        /// samples keeps only the last 500.
        /// </summary>
        public virtual void Import(IPressureData data)
        {
            Clear();
            foreach (var d in data.GetSamples())
            {
                AddData(new DBPressureSample(d));
            }
        }

        /// <summary>
        /// Takes its key from the one-to-one HardwareData record instead of generating one.
        /// </summary>
        [PrimaryKey(PrimaryKeyType.Foreign, "HardwareDataID")]
        public virtual int id
        { get; set; }

        [OneToOne(Cascade = CascadeEnum.SaveUpdate)]
        public virtual HardwareData HardwareData
        { get; set; }

        /// <summary>
        /// Saving this record also saves new or changed samples because of the save/update cascade.
        /// </summary>
        [HasMany(typeof(DBPressureSample), ColumnKey = "PressureDataID", RelationType = RelationType.Bag, Lazy = true, Cascade = ManyRelationCascadeEnum.SaveUpdate, CollectionType = typeof(ListCollectionFactory<IPressureSample>))]
        public virtual IListCollection<IPressureSample> Samples
        {
            get { return m_PressureSamples; }
            private set { m_PressureSamples = value; }
        }

        public virtual int Count
        {
            get { return Samples.Count; }
        }

        /// <summary>
        /// Writers lock on the samples collection, while SyncRoot returns this object, so the two
        /// are different lock objects.
        /// </summary>
        public virtual object DataLock
        {
            get { return Samples; }
        }

        public virtual object SyncRoot
        {
            get { return this; }
        }

        public virtual void Clear()
        {
            Samples.Clear();
        }

        /// <summary>
        /// Sliding window: at 500 samples, index 0, the oldest added, is removed before appending,
        /// so Count stays at or below 500 through this method.
        /// </summary>
        public virtual void AddData(IPressureSample sample)
        {
            lock (DataLock)
            {
                if (Samples.Count >= m_PressureDataBufferSize)
                {
                    Samples.RemoveAt(0);
                }
                Samples.Add(sample);
            }
        }

        /// <summary>
        /// Keeps only samples strictly inside the interval and rebases their timestamps to the
        /// first kept one. Example: an interval of 1s to 5s with samples at 0.5s, 2s, 3s and 5s
        /// keeps 2s and 3s, stored as 0s and 1s.
        /// </summary>
        public virtual void AddDataRange(IPressureData samples, TimeInterval interval)
        {
            var orderedSamples = new List<IPressureSample>();

            IListCollection<IPressureSample> validSamples;
            lock(DataLock)
            {
                validSamples = samples.GetSamples();
                foreach (var s in validSamples)
                {
                    // New wrappers mean the timestamp rebasing below leaves the source samples'
                    // timestamps unchanged.
                    orderedSamples.Add(new DBPressureSample(s));
                }
            }

            TimeSpan firstTimeStamp = new TimeSpan();

            if (orderedSamples.Count > 0)
            {
                foreach (var sample in orderedSamples)
                {
                    if (isValid(sample, interval))
                    {
                        // Zero stands for "no zero point yet", so the first kept sample becomes
                        // the zero point.
                        if (firstTimeStamp == TimeSpan.Zero)
                        {
                            firstTimeStamp = sample.TimeStamp;
                        }
                        sample.TimeStamp = sample.TimeStamp - firstTimeStamp;
                        AddData(sample);
                    }
                }
            }

            
        }

        private static bool isValid(IPressureSample sample, TimeInterval interval)
        {
            if (sample == null)
            {
                return false;
            }
            // Both bounds are exclusive, so a sample exactly at Start or End is dropped.
            return sample.TimeStamp > interval.Start && sample.TimeStamp < interval.End;
        }

        /// <summary>
        /// Returns the live collection, not a copy, so later AddData calls show up in it.
        /// </summary>
        public virtual IListCollection<IPressureSample> GetSamples()
        {
            return m_PressureSamples;
        }
    }
}
