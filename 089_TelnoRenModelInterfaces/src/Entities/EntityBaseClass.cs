using System.Collections.Generic;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using MelraLin.MotionCatalyst.DomainModel.Entities;
using MotionCatalyst.Logging;
using Castle.ActiveRecord;
using Castle.Core.Internal;
using System.ComponentModel;
using MelraLin.Utils;
using MelraLin.Utils.Extensions;

namespace TelnoRen.Model.Interfaces.Entities
{
    /// <summary>
    /// Base for all mapped entities: the shared id key, a table-name lookup and change
    /// notification.
    /// </summary>
    public abstract class EntityBaseClass : IDatabaseEntity, INotifyPropertyChanged
    {
        /// <summary>
        /// Static, so one base directory serves every entity in the process. It must be assigned
        /// before any relative-path property is read or written, or the getter throws.
        /// </summary>
        private static DirectoryInfo? _baseDir;
        public static DirectoryInfo BaseDir
        {
            get
            {
                if (_baseDir is null)
                    throw new InvalidOperationException($"Make sure to assign {nameof(EntityBaseClass)}.{nameof(BaseDir)} property before accessing any entity properties that use relative paths.");

                return _baseDir;
            }
            set
            {
                ArgumentNullException.ThrowIfNull(value);
                // Only absolute paths are accepted, so stored relative paths do not depend on the
                // current directory.
                if (!Path.IsPathRooted(value.FullName))
                    throw new ArgumentException("Expected absolute path.").AddData(new KV("path", value.FullName));
                _baseDir = value;
            }
        }

        /// <summary>
        /// returns the table name mapped from the ActiveRecord attribute
        /// </summary>
        /// <returns>the table name</returns>
        public virtual string GetTableName()
        {
            // Reads the attribute of the runtime type, so a subclass reports its own table.
            var attr = GetType().GetAttribute<ActiveRecordAttribute>();
            return attr.Table;
        }
        #region PropertyChanged certification
        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public virtual event PropertyChangedEventHandler? PropertyChanged;
        #endregion PropertyChanged certification

        /// <summary>
        /// id is the primary key of the DBEntity class - subclasses may add their own primary keys - but this one is for all DBEntity subclasses.
        /// </summary>
        public virtual int id { get; set; }

        /// <summary>
        /// indicates whether the current object is equal to another object of the same type.
        /// </summary>
        /// <param name="other"></param>
        /// <returns>true if the current object is equal to the 'other' parameter, otherwise false - returns false if the caller or the other obj is null.. </returns>
        public virtual bool Equals(IDatabaseEntity other)
        {
            // Equality is by id and exact type. Two unsaved entities of the same type both have id
            // 0 and therefore compare equal.
            if (other is null) return false;
            if (ReferenceEquals(this, other)) return true;
            return id.Equals(other.id) && GetType() == other.GetType();
        }


        /// <summary>
        /// Raises a property changed event.
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        protected virtual void RaisePropertyChanged(string propertyName)
        {
            // When there are no handlers, this does nothing.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// The lambda must be a plain member access such as () =&gt; Name; any other body fails the
        /// cast in GetPropertyName.
        /// </summary>
        protected virtual void RaisePropertyChanged<T>(Expression<Func<T>> propertyExpression)
        {
            RaisePropertyChanged(GetPropertyName(propertyExpression));
        }

        /// <summary>
        /// Sets the property to the assigned value and raises the PropertyChanged event when the value changes.
        /// </summary>
        /// <typeparam name="T">property type</typeparam>
        /// <param name="field">reference to the backing field for the property being set</param>
        /// <param name="value">value to be assigned to the property</param>
        /// <param name="forceNotifyPropertyChangedEvent">when <code>true</code> causes the function to always raise the PropertyChanged event even when the property value has not changed.</param>
        /// <param name="propertyName">name of the property being assigned to called from the calling method via <see cref="CallerMemberNameAttribute"/></param>
        protected virtual bool SetValue<T>(ref T field, T value, bool forceNotifyPropertyChangedEvent = false, [CallerMemberName] string? propertyName = "")
        {
            // Uses the default comparer for T. It returns true only when the field was assigned.
            if (forceNotifyPropertyChangedEvent || !EqualityComparer<T>.Default.Equals(field, value))
            {
                field = value;
                // Raised after the assignment, so handlers read the new value.
                RaisePropertyChanged(propertyName);
                return true;
            }
            return false;
        }
        private static string GetPropertyName<T>(Expression<Func<T>> propertyExpression)
        {
            return ((MemberExpression)propertyExpression.Body).Member.Name;
        }
    }
}
