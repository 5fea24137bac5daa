/*
 * Holds the fixed settings a DataRange works against: the user object type, a non-empty read-only
 * copy of the sort descriptions, an optional filter predicate and an optional filter expression.
 * Equality is by value, so ranges built on separate but matching contexts can count as the same
 * range in DataRange.IsSameRange.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Linq;

namespace Xceed.Wpf.Data
{
  internal sealed class DataRangeContext : IEquatable<DataRangeContext>
  {
    private readonly Type m_userObjectType;
    private readonly IList<SortDescription> m_sortDescriptions;
    private readonly Predicate<object> m_filter;
    private readonly FilterExpressionBase m_filterExpression;

    internal DataRangeContext(
      Type userObjectType,
      IEnumerable<SortDescription> sortDescriptions,
      Predicate<object> filter,
      FilterExpressionBase filterExpression )
    {
      // The type and the sort descriptions are required, and an empty sort list is rejected; both
      // filters may be null.
      if( userObjectType == null )
        throw new ArgumentNullException( "userObjectType" );

      m_userObjectType = userObjectType;

      if( sortDescriptions == null )
        throw new ArgumentNullException( "sortDescriptions" );

      // Copying with ToList keeps later changes to the caller's sequence out of this context.
      m_sortDescriptions = new ReadOnlyCollection<SortDescription>( sortDescriptions.ToList() );

      if( m_sortDescriptions.Count <= 0 )
        throw new ArgumentException( "sortDescriptions must have at least one item.", "sortDescriptions" );

      m_filter = filter;
      m_filterExpression = filterExpression;
    }

    internal Type UserObjectType
    {
      get
      {
        return m_userObjectType;
      }
    }

    internal IList<SortDescription> SortDescriptions
    {
      get
      {
        return m_sortDescriptions;
      }
    }

    internal Predicate<object> Filter
    {
      get
      {
        return m_filter;
      }
    }

    internal FilterExpressionBase FilterExpression
    {
      get
      {
        return m_filterExpression;
      }
    }

    public override int GetHashCode()
    {
      // The hash uses only the type and the filter expression. Equals also requires both of these
      // to match, so equal contexts always share a hash.
      return 17 
        ^ ComputeHashCode( this.UserObjectType ) 
        ^ ComputeHashCode( this.FilterExpression ); 
    }

    public override bool Equals( object obj )
    {
      return this.Equals( obj as DataRangeContext );
    }

    public bool Equals( DataRangeContext obj )
    {
      if( obj == null )
        return false;

      if( object.ReferenceEquals( obj, this ) )
        return true;

      // Sort descriptions must match in the same order. Filters are compared with delegate
      // equality, which requires the same method and target.
      return object.Equals( this.UserObjectType, obj.UserObjectType )
        && object.Equals( this.Filter, obj.Filter )
        && object.Equals( this.FilterExpression, obj.FilterExpression )
        && this.SortDescriptions.SequenceEqual( obj.SortDescriptions );
    }

    private static int ComputeHashCode( object obj )
    {
      if( obj == null )
        return 0;

      return obj.GetHashCode();
    }
  }
}
