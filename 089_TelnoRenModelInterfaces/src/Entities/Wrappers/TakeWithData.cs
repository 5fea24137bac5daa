/*
 * Bundles a Take with its file-loaded TakeData and optional launch monitor data. Identity,
 * equality and hashing all come from the Take alone, so two wrappers holding equal Takes are equal
 * even when their attached data differs.
 */
using System;

namespace TelnoRen.Model.Interfaces.Entities.Wrappers {

    public class TakeWithData : IEquatable<TakeWithData> {

        /// <summary>
        /// Take and file data are required and throw ArgumentNullException when null; launch
        /// monitor data may be null.
        /// </summary>
        public TakeWithData(Take entity, TakeData dataFromFiles, InMemoryLaunchMonitorData launchMonitor){
            Entity = entity ?? throw new ArgumentNullException(nameof(entity));
            DataFromFiles = dataFromFiles ?? throw new ArgumentNullException(nameof(dataFromFiles));
            LaunchMonitor = launchMonitor;
        }
        public InMemoryLaunchMonitorData LaunchMonitor { get; }
        public TakeData DataFromFiles { get; }
        public Take Entity { get; }

        public int id => Entity.id;

        #region Equality Methods
        public bool Equals(TakeWithData other) {
            if(ReferenceEquals(other, null)) return false;
            if(ReferenceEquals(this, other)) return true;
            return this.Entity.Equals(other.Entity);
        }

        public override bool Equals(object obj) {
            if(ReferenceEquals(obj, null)) return false;
            if(ReferenceEquals(this, obj)) return true;
            // An exact type match is required, so a subclass instance never equals a base-class
            // instance.
            if(obj.GetType() != this.GetType()) return false;
            return Equals((TakeWithData)obj);
        }

        public override int GetHashCode() {
            // Hashing the same Take that Equals compares keeps equal wrappers in the same hash
            // bucket.
            return Entity.GetHashCode();
        }

        public static bool operator ==(TakeWithData left, TakeWithData right) {
            // The static object.Equals returns true when both sides are null and false when only
            // one is, before calling the override.
            return Equals(left, right);
        }

        public static bool operator !=(TakeWithData left, TakeWithData right) {
            return !Equals(left, right);
        }
        #endregion

    }
}
