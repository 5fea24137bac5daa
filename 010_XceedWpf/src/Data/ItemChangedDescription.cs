using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Xceed.Wpf.Data
{
  /// <summary>
  /// Represents a change made to the item.
  /// </summary>
  public sealed class ItemChangedDescription
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="ItemChangedDescription"/> class
    /// that wraps the specified items.
    /// </summary>
    /// <param name="item">An item that has been changed.</param>
    public ItemChangedDescription( object item )
    {
      if( item == null )
        throw new System.ArgumentNullException( "item" );

      this.Item = item;
      // The read-only wrapper is a view over the live list, so properties added later in the
      // constructor show through it.
      m_readOnlyChangedProperties = new ReadOnlyCollection<PropertyChangedDescription>( m_changedProperties );
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="ItemChangedDescription"/> class with
    /// the specified item and a changed property.
    /// </summary>
    /// <param name="item">An item that has been changed.</param>
    /// <param name="propertyName">The name of the changed property.</param>
    public ItemChangedDescription( object item, string propertyName )
      : this( item, new string[] { propertyName } )
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="ItemChangedDescription"/> class with the
    /// specified item and a changed property and its old value.
    /// </summary>
    /// <param name="item">An item that has been changed.</param>
    /// <param name="propertyName">The name of the changed property.</param>
    /// <param name="oldValue">The old value of the changed property.</param>
    public ItemChangedDescription( object item, string propertyName, object oldValue )
      : this( item, new PropertyChangedDescription[] { new PropertyChangedDescription( propertyName, oldValue ) } )
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="ItemChangedDescription"/> class with the 
    /// specified item and the names of the properties that were changed on the item.
    /// </summary>
    /// <param name="item">An item that has been changed.</param>
    /// <param name="propertiesName">The names of the changed properties.</param>
    public ItemChangedDescription( object item, IEnumerable<string> propertiesName )
      : this( item, CreateDescriptions( propertiesName ) )
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="ItemChangedDescription"/> class with the
    /// specified item and the properties that were changed on the item.
    /// </summary>
    /// <param name="item">An item that has been changed.</param>
    /// <param name="propertiesChanged">The changes (name, old value) of the properties.</param>
    /// <exception cref="System.ArgumentException">
    /// There are duplicated values in <paramref name="propertiesChanged"/>.
    /// </exception>
    public ItemChangedDescription( object item, IEnumerable<PropertyChangedDescription> propertiesChanged )
      : this( item )
    {
      // A null collection counts as no changed properties, not as an error.
      if( propertiesChanged == null )
        propertiesChanged = new PropertyChangedDescription[ 0 ];

      // Taking a snapshot enumerates the input once, so the duplicate check and the copy see the
      // same elements.
      var validPropertyChangedDescriptions = propertiesChanged.ToArray();
      if( validPropertyChangedDescriptions.Length > 0 )
      {
        // Duplicates are detected by property name only; two entries for one name with different
        // old values are still rejected.
        if( HasDuplicateValues( validPropertyChangedDescriptions ) )
          throw new System.ArgumentException( "The specified property must be unique.", "propertiesChanged" );

        m_changedProperties.AddRange( validPropertyChangedDescriptions );
      }
    }

    #region Item Property

    /// <summary>
    /// Gets the item that has been changed.
    /// </summary>
    public object Item
    {
      get;
      private set;
    }

    #endregion

    #region ChangedProperties Property

    /// <summary>
    /// Gets a collection containing the properties changed in the item.
    /// </summary>
    public ICollection<PropertyChangedDescription> ChangedProperties
    {
      get
      {
        return m_readOnlyChangedProperties;
      }
    }

    #endregion

    internal ItemChangedDescription CreateWithNewItem( object item )
    {
      if( item == null )
        throw new System.ArgumentNullException( "item" );

      // The changed properties are passed on again, so the new instance gets its own copy of the
      // same descriptions for the other item.
      return new ItemChangedDescription( item, m_readOnlyChangedProperties );
    }

    #region StaticHelpers

    /// <summary>
    /// Each name becomes a description without an old value; a null sequence gives an empty one.
    /// </summary>
    private static IEnumerable<PropertyChangedDescription> CreateDescriptions( IEnumerable<string> propertiesNames )
    {
      if( propertiesNames == null )
        return Enumerable.Empty<PropertyChangedDescription>();

      // The query is deferred; it runs when the constructor calls ToArray.
      return
        from propertyName in propertiesNames
        select new PropertyChangedDescription( propertyName );
    }

    /// <summary>
    /// Returns true as soon as a property name repeats; an empty or null input has no duplicates.
    /// </summary>
    private static bool HasDuplicateValues(IEnumerable<PropertyChangedDescription> propertiesChanged)
    {
      if( propertiesChanged != null && propertiesChanged.Any() )
      {
        var propertyNames = new HashSet<string>();
        foreach (var propertyChanged in propertiesChanged)
        {
          var propertyName = propertyChanged.PropertyName;
          if (propertyNames.Contains(propertyName))
            return true;

          propertyNames.Add(propertyName);
        }
      }
      return false;
    }

    #endregion

    private ReadOnlyCollection<PropertyChangedDescription> m_readOnlyChangedProperties;
    /// <summary>
    /// Created empty with every instance so the read-only wrapper has a list to wrap before any
    /// property is added.
    /// </summary>
    private List<PropertyChangedDescription> m_changedProperties = new List<PropertyChangedDescription>( 0 );
  }
}
