/*
 * Records which properties of a target item changed and, per property, whether its old value is
 * known. Each dictionary entry maps a property name to a pair of (old value available, old value).
 * An empty dictionary means the changed properties are unknown, so every sort or group description
 * is reported as changed. Old values are only ever found for sort descriptions,
 * PropertyGroupDescription and DataGroupDescription.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Data;

namespace Xceed.Wpf.Data
{
  internal class ItemChangedInfo
  {
    #region Private Members

    /// <summary>
    /// Stays empty for the target-only constructor, which is what GetIsValueChanged reads as
    /// everything may have changed.
    /// </summary>
    private IDictionary<string, Tuple<bool, object>> m_modifiedProperties =
      new Dictionary<string, Tuple<bool, object>>();

    #endregion

    #region Constructors

    /// <summary>
    /// Used only by CreateWithNewTarget, which fills Target and the dictionary itself.
    /// </summary>
    internal ItemChangedInfo()
    {
    }

    public ItemChangedInfo( object target )
    {
      if( target == null )
        throw new ArgumentNullException( "target" );

      this.Target = target;
    }

    public ItemChangedInfo( object target, string propertyName )
    {
      if( target == null )
        throw new ArgumentNullException( "target" );

      if( propertyName == null )
        throw new ArgumentNullException( "propertyName" );

      this.Target = target;

      // Save the No-Old-Value state to honor the behavior of this constructor overload.
      m_modifiedProperties.Add( propertyName, new Tuple<bool, object>( false, null ) );
    }

    public ItemChangedInfo( object target, string propertyName, object oldValue )
    {
      if( target == null )
        throw new ArgumentNullException( "target" );

      if( propertyName == null )
        throw new ArgumentNullException( "propertyName" );

      this.Target = target;
      m_modifiedProperties.Add( propertyName, new Tuple<bool, object>( true, oldValue ) );
    }

    /// <summary>
    /// A property listed twice makes Dictionary.Add throw ArgumentException.
    /// </summary>
    public ItemChangedInfo( object target, IEnumerable<string> properties )
    {
      if( target == null )
        throw new ArgumentNullException( "target" );

      if( properties == null )
        throw new ArgumentNullException( "properties" );

      if( !properties.Any() )
        throw new ArgumentException( "The specified properties must contain at least one entry.", "properties" );

      if( properties.Any( prop => ( prop == null ) ) )
        throw new ArgumentException( "The specified properties cannot contain null property names.", "properties" );

      this.Target = target;

      m_modifiedProperties = new Dictionary<string, Tuple<bool, object>>();
      foreach( string propName in properties )
      {
        m_modifiedProperties.Add( propName, new Tuple<bool, object>( false, null ) );
      }
    }

    /// <summary>
    /// Each property's old value is looked up in availableOldValues. For example, properties [A, B]
    /// with old values {A: 5} store A as (true, 5) and B as (false, null). Extra keys in
    /// availableOldValues are ignored.
    /// </summary>
    public ItemChangedInfo( object target, IEnumerable<string> properties, IDictionary<string, object> availableOldValues )
    {
      if( target == null )
        throw new ArgumentNullException( "target" );

      if( properties == null )
        throw new ArgumentNullException( "properties" );

      if( availableOldValues == null )
        throw new ArgumentNullException( "availableOldValues" );

      if( !properties.Any() )
        throw new ArgumentException( "The specified properties must contain at least one entry.", "properties" );

      if( properties.Any( prop => ( prop == null ) ) )
        throw new ArgumentException( "The specified properties cannot contain null property names.", "properties" );

      this.Target = target;

      m_modifiedProperties = new Dictionary<string, Tuple<bool, object>>();
      foreach( string propName in properties )
      {
        object oldValue = null;
        bool isOldValueAvailable = availableOldValues.TryGetValue( propName, out oldValue );

        m_modifiedProperties.Add( propName, new Tuple<bool, object>( isOldValueAvailable, oldValue ) );
      }
    }

    #endregion

    #region Internal Members

    internal object Target
    {
      get;
      private set;
    }

    /// <summary>
    /// True when nothing specific was recorded; otherwise true only if the sort property is one of
    /// the recorded names.
    /// </summary>
    internal bool GetIsValueChanged( SortDescription sortDescription )
    {
      if( !m_modifiedProperties.Any() )
        return true;

      bool isAvailable = m_modifiedProperties.ContainsKey( sortDescription.PropertyName );
      return isAvailable;
    }

    internal bool GetIsValueChanged( GroupDescription groupDescription )
    {
      if( groupDescription == null )
        throw new ArgumentNullException( "groupDescription" );

      if( !m_modifiedProperties.Any() )
        return true;

      // Description types other than these two have no property name to match, so they are always
      // treated as changed.
      if( !( groupDescription is PropertyGroupDescription ) && !( groupDescription is DataGroupDescription ) )
        return true;

      string propName = groupDescription.GetPropertyName();
      bool isAvailable = m_modifiedProperties.ContainsKey( propName );
      return isAvailable;
    }

    /// <summary>
    /// Returns whether an old value was recorded, not whether the property changed. A property
    /// stored without an old value gives false with null, just like an unknown property.
    /// </summary>
    internal bool TryGetOldValue( SortDescription sortDescription, out object oldValue )
    {
      Tuple<bool, object> tuple;
      bool propExists = m_modifiedProperties.TryGetValue( sortDescription.PropertyName, out tuple );

      if( propExists )
      {
        oldValue = tuple.Item2;
        return tuple.Item1;
      }

      oldValue = null;
      return false;
    }

    internal bool TryGetOldValue( GroupDescription groupDescription, out object oldValue )
    {
      if( groupDescription == null )
        throw new ArgumentNullException( "groupDescription" );

      if( !( groupDescription is PropertyGroupDescription ) && !( groupDescription is DataGroupDescription ) )
      {
        oldValue = null;
        return false;
      }

      Tuple<bool, object> tuple;
      bool propExists = m_modifiedProperties.TryGetValue( groupDescription.GetPropertyName(), out tuple );

      if( propExists )
      {
        oldValue = tuple.Item2;
        return tuple.Item1;
      }

      oldValue = null;
      return false;
    }

    // Creates a new instance of this class with a different target, but reusing the same modified properties dictionary.
    internal ItemChangedInfo CreateWithNewTarget( object newTarget )
    {
      if( newTarget == null )
        throw new ArgumentNullException( "newTarget" );

      ItemChangedInfo info = new ItemChangedInfo();
      info.Target = newTarget;
      // Both instances then report the same properties and old values.
      info.m_modifiedProperties = m_modifiedProperties;

      return info;
    }

    #endregion
  }
}
