/*
 * Holds one landing record, copied from any ILandingData: a validity flag, time, carry, side, two
 * angles and speed. Its properties carry [Property] mapping attributes, while the class itself has
 * no ActiveRecord attribute.
 */
using System.Runtime.CompilerServices;
using Castle.ActiveRecord;
using TelnoRen.Common.Interfaces;
using TelnoRen.Collect.Interfaces;

namespace TelnoRen.Model.Persistence.DB.Entities.LaunchMonitor
{
    /// <summary>
    /// Interface for landing data.
    /// </summary>
    public class DBLandingData : ILandingData
    {

        public DBLandingData()
        {

        }

        /// <summary>
        /// A null source leaves the defaults: Valid is false and every number is 0.0.
        /// </summary>
        public DBLandingData(ILandingData data)
        {
            if (data != null)
            {
                Valid = data.Valid;
                Time = data.Time;
                Carry = data.Carry;
                Side = data.Side;
                HorizontalAngle = data.HorizontalAngle;
                VerticalAngle = data.VerticalAngle;
                Speed = data.Speed;

            }
        }

        [Property]
        public virtual bool Valid { get; set; }

        [Property]
        public virtual double Time { get; set; }

        [Property]
        public virtual double Carry { get; set; }
        
        [Property]
        public virtual double Side { get; set; }
        
        [Property]
        public virtual double HorizontalAngle { get; set; }
        
        [Property]
        public virtual double VerticalAngle { get; set; }
        
        [Property]
        public virtual double Speed { get; set; }
        
        /// <summary>
        /// Resets to the same state the parameterless constructor leaves, so a cleared object reads
        /// the same as a new one.
        /// </summary>
        public virtual void Clear()
        {
            Valid = false;
            Time = 0.0;
            Carry = 0.0;
            Side = 0.0;
            HorizontalAngle = 0.0;
            VerticalAngle = 0.0;
            Speed = 0.0;
        }
    }
}
