/*
 * Wraps a group header's DataPath as a bindable object that pairs each level's value with the
 * property name of the group description at the same position. The constructor builds this pair
 * list once. It maps each DataItem of the path to its data (null when the item is not loaded) and
 * matches it, in order, with the group descriptions. GroupValue reads the path's last child
 * directly, while RootValue and LeafValue read the first and last pairs. The list is never
 * rebuilt, so later changes to the path or the descriptions are not reflected. ToString gives the
 * group value's text, or an empty string when the value is null.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Xceed.Wpf.Data;

namespace Xceed.Wpf.ListBox
{
  public class GroupDataContext : INotifyPropertyChanged
  {
    #region PROPERTIES

    internal DataPath DataPath
    {
      get
      {
        return m_dataPath;
      }
    }

    public object GroupValue
    {
      get
      {
        DataPath path = this.DataPath;
        if( path == null )
          throw new ListBoxInternalException( "No DataPath accessible for a GroupDataContext." );

        // This reads the last DataItem's Data even when that item is not loaded, whereas the pairs
        // hold null for unloaded items.
        return path.LastChild.Data;
      }
    }

    public object LeafValue
    {
      get
      {
        // Last() throws InvalidOperationException on an empty list, which happens when the path
        // yields no items or there are no group descriptions.
        if( this.FieldNameValuePairs == null )
          throw new ListBoxInternalException( "FieldNameValuePairs is null." );
        else
          return this.FieldNameValuePairs.Last().Value;

      }
    }

    public object RootValue
    {
      get
      {
        if( this.FieldNameValuePairs == null )
          throw new ListBoxInternalException( "FieldNameValuePairs is null." );
        else
          return this.FieldNameValuePairs.First().Value;
      }
    }

    public List<FieldNameValuePair> FieldNameValuePairs
    {
      get
      {
        return m_fieldNameValuePairs;
      }
    }

    #endregion

    #region CONSTRUCTORS

    internal GroupDataContext( DataPath dataPath, ObservableCollection<GroupDescription> groupDescriptions )
    {
      if( dataPath == null )
        throw new ArgumentNullException( "dataPath" );

      if( groupDescriptions == null )
        throw new ArgumentNullException( "groupDescriptions" );

      m_dataPath = dataPath;
      m_groupDescriptions = groupDescriptions;

      // Builds the pairs here, after both fields are assigned, because the builder reads
      // m_dataPath and m_groupDescriptions.
      BuildGroupValueDescriptionList();
    }

    #endregion

    public override string ToString()
    {
      object item = this.GroupValue;
      if( item != null )
        return item.ToString();

      return String.Empty;
    }

    #region PRIVATE METHODS

    private IEnumerator GetEnumerator()
    {
      if( m_dataPath == null )
        throw new ListBoxInternalException( "No DataPath accessible for a GroupDataContext" );

      // Items are visited in the order DataPath enumerates them, and that order decides which pair
      // is treated as root and which as leaf.
      return m_dataPath.Select( new Func<DataItem, object>( DataItemToDataConverter ) ).GetEnumerator();
    }

    private object DataItemToDataConverter( DataItem dataItem )
    {
      if( dataItem == null )
        return null;
      else if( !dataItem.IsLoaded )
        return null;
      else
        return dataItem.Data;
    }

    private void BuildGroupValueDescriptionList()
    {
      m_fieldNameValuePairs = new List<FieldNameValuePair>();

      IEnumerator valueEnumerator = this.GetEnumerator();
      if( valueEnumerator == null )
        throw new ListBoxInternalException( "Enumerator is null." );

      int i = 0;
      String fieldName = null;
      FieldNameValuePair fieldNameValuePair = null;

      while( valueEnumerator.MoveNext() )
      {
        // Pairs only as many path items as there are group descriptions and ignores any extra
        // items. For example, a path of 3 items with 2 descriptions gives 2 pairs, and the second
        // is marked as the leaf.
        if( i < 0 || i >= m_groupDescriptions.Count )
          break;

        object value = valueEnumerator.Current;
        fieldName = m_groupDescriptions.ElementAt( i ).GetPropertyName();
        fieldNameValuePair = new FieldNameValuePair( value, fieldName );

        // With a single description, the one pair is both root and leaf. If the path is shorter
        // than the description list, no pair is marked as the leaf.
        if( i == 0 )
          fieldNameValuePair.IsRoot = true;

        if( i == m_groupDescriptions.Count - 1 )
          fieldNameValuePair.IsLeaf = true;

        m_fieldNameValuePairs.Add( fieldNameValuePair );

        i++;
      }
    }

    #endregion

    #region INotifyPropertyChanged Members

    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// A null name is turned into an empty string, which WPF binding treats as "all properties
    /// changed".
    /// </summary>
    private void RaisePropertyChanged( String propertyName )
    {
      if( propertyName == null )
        propertyName = String.Empty;

      if( this.PropertyChanged != null )
        this.PropertyChanged( this, new PropertyChangedEventArgs( propertyName ) );
    }

    #endregion

    #region private fields

    private DataPath m_dataPath;
    private List<FieldNameValuePair> m_fieldNameValuePairs;

    private ObservableCollection<GroupDescription> m_groupDescriptions;

    #endregion private fields
  };
}
