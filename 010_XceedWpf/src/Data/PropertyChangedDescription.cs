using System;

namespace Xceed.Wpf.Data
{
    /// <summary>
    /// Describe the change of a single property
    /// </summary>
    public sealed class PropertyChangedDescription
    {
        /// <summary>
        /// Initializes a new instance of <see cref="PropertyChangedDescription"/>
        /// </summary>
        /// <param name="propertyName">Name of the changed property.</param>
        public PropertyChangedDescription( string propertyName )
            : this( propertyName, UnsetValue )
        {
        }

        /// <summary>
        /// Initializes a new instance of <see cref="PropertyChangedDescription"/>
        /// </summary>
        /// <param name="propertyName">Name of the changed property.</param>
        /// <param name="oldValue">Old value of the changed property.</param>
        public PropertyChangedDescription( string propertyName, object oldValue )
        {
            // The name is required, while the old value may be null. UnsetValue, not null, marks
            // an old value that was never given.
            if( propertyName == null )
                throw new ArgumentNullException( "propertyName" );

            this.PropertyName = propertyName;
            this.OldValue = oldValue;
        }

        /// <summary>
        /// Name of the changed property
        /// </summary>
        public string PropertyName
        {
            get;
            private set;
        }

        /// <summary>
        /// Previous value of the changed property
        /// </summary>
        public object OldValue
        {
            get;
            private set;
        }

        /// <summary>
        /// Marker object for unset <see cref="OldValue"/> of a property.
        /// </summary>
        public static readonly object UnsetValue = new NoValue();

        /// <summary>
        /// This private type gives UnsetValue an identity that no caller can create, so a reference
        /// check against UnsetValue cannot match a real old value.
        /// </summary>
        class NoValue
        {
        }
    }
}
