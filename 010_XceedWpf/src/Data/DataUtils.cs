using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Windows;
using System.Windows.Data;

namespace Xceed.Wpf.Data
{
  internal static class DataUtils
  {
    /// <summary>
    /// Fixed seed, so the sequence of call ids repeats from one process run to the next.
    /// </summary>
    private static Random RandomGenerator = new Random( 1 );

    /// <summary>
    /// Direction step: zero and negative sizes both give -1, so a size of 0 counts as backward.
    /// </summary>
    internal static int GetUnit( int moveOrFetchSize )
    {
      return DataUtils.GetUnit( Convert.ToInt64( moveOrFetchSize ) );
    }

    internal static int GetUnit( long moveOrFetchSize )
    {
      return moveOrFetchSize <= 0 ? -1 : 1;
    }

    /// <summary>
    /// The move size decides the direction; only when there is no move does the fetch size decide,
    /// and a fetch of 0 counts as forward.
    /// </summary>
    internal static bool IsQueryingForward( long moveSize, int fetchSize )
    {
      if( moveSize == 0 )
        return fetchSize >= 0;
      else
        return moveSize >= 0;
    }

    /// <summary>
    /// Returns the collection itself when it already implements ICollection; otherwise it returns a
    /// List copy, so later changes to the source are not seen through the result. Null gives null.
    /// </summary>
    internal static ICollection ConvertToNonGeneric<T>( ICollection<T> collection )
    {
      if( collection == null )
        return null;

      ICollection nonGenericCollection = collection as ICollection;
      if( nonGenericCollection == null )
      {
        ICollection copy = new List<T>( collection );
        return copy;
      }
      return nonGenericCollection;
    }

    /// <summary>
    /// Next(0, 255) excludes 255, so each byte lies in 0 to 254.
    /// </summary>
    internal static Guid CreateCallId()
    {
      byte[] bytes = new byte[ 16 ];
      for( int i = 0; i < 16; i++ )
      {
        bytes[ i ] = (byte)RandomGenerator.Next( 0, 255 );
      }
      return new Guid( bytes );
    }

    /// <summary>
    /// True for reference types and Nullable&lt;T&gt;; false for other value types and for null.
    /// </summary>
    internal static bool IsNullableType( this Type type )
    {
      if( type == null )
        return false;

      return type.IsClass || IsNullableStruct( type );
    }

    internal static bool IsNullableStruct( this Type type )
    {
      if( type == null )
        return false;
      return type.IsGenericType && type.GetGenericTypeDefinition() == typeof( Nullable<> );
    }

    /// <summary>
    /// True only when derivedType has a non-abstract version of the method declared in a type other
    /// than the method's own declaring type.
    /// </summary>
    internal static bool IsMethodImplemented( MethodInfo methodInfo, Type derivedType )
    {
      if( methodInfo == null || derivedType == null )
        return false;

      // Get the method info for the method that overrides methodInfo in the type derivedType.
      MethodInfo derivedMethodInfo = GetOverridedMethodDefinition( methodInfo, derivedType );
      if( derivedMethodInfo == null || derivedMethodInfo.IsAbstract )
        return false;

      // Check if the derived method is implemented in a type other than the base type.
      return methodInfo.DeclaringType != derivedMethodInfo.DeclaringType;
    }

    /// <summary>
    /// These overloads take a lambda whose body is a method call and return that method, or null
    /// when the body is not a call.
    /// </summary>
    internal static MethodInfo GetMethodDefinition<T1, TResult>(
      Expression<Func<T1, TResult>> lambda )
    {
      return GetMethodDefinition( (System.Linq.Expressions.Expression)lambda );
    }

    internal static MethodInfo GetMethodDefinition<T1, T2, TResult>(
      Expression<Func<T1, T2, TResult>> lambda )
    {
      return GetMethodDefinition( (System.Linq.Expressions.Expression)lambda );
    }

    internal static MethodInfo GetMethodDefinition<T1, T2, T3, TResult>(
      Expression<Func<T1, T2, T3, TResult>> lambda )
    {
      return GetMethodDefinition( (System.Linq.Expressions.Expression)lambda );
    }

    internal static MethodInfo GetMethodDefinition<T1, T2, T3, T4, TResult>(
      Expression<Func<T1, T2, T3, T4, TResult>> lambda )
    {
      return GetMethodDefinition( (System.Linq.Expressions.Expression)lambda );
    }

    internal static MethodInfo GetMethodDefinition<T1, T2, T3, T4, T5, TResult>(
      Expression<Func<T1, T2, T3, T4, T5, TResult>> lambda )
    {
      return GetMethodDefinition( (System.Linq.Expressions.Expression)lambda );
    }

    internal static MethodInfo GetMethodDefinition<T1, T2, T3, T4, T5, T6, TResult>(
      Expression<Func<T1, T2, T3, T4, T5, T6, TResult>> lambda )
    {
      return GetMethodDefinition( (System.Linq.Expressions.Expression)lambda );
    }

    internal static RelativeOffset CalculateRelativeOffset( RelativeOffset currentOffset, long absoluteOffsetDifference )
    {
      return DataUtils.CalculateRelativeOffset( currentOffset, absoluteOffsetDifference, true );
    }

    /// <summary>
    /// A start-based offset moves with the difference and an end-based one moves against it. For
    /// example, an end-based offset of 3 with a difference of 5 gives -2, which maxToZero clamps to
    /// 0 with the flag set on the EstimateInt64. A null current offset gives null.
    /// </summary>
    internal static RelativeOffset CalculateRelativeOffset( RelativeOffset currentOffset, long absoluteOffsetDifference, bool maxToZero )
    {
      RelativeOffset resolvedOffset = null;

      // NOTE: if the initial offset is not valid, offsets are not calculated !!!
      if( currentOffset != null )
      {
        if( currentOffset.ReferencePosition == OffsetReferencePosition.StartSide )
        {
          resolvedOffset = currentOffset + absoluteOffsetDifference;
        }
        else
        {
          resolvedOffset = currentOffset - absoluteOffsetDifference;
        }

        if( maxToZero && ( resolvedOffset.Value < 0 ) )
        {
          resolvedOffset = new RelativeOffset( new EstimateInt64( 0L, true ), resolvedOffset.ReferencePosition );
        }
      }

      return resolvedOffset;
    }

    internal static IEnumerable<string> GetGroupNames( IEnumerable<GroupDescription> groupDescriptions )
    {
      foreach( var groupDescription in groupDescriptions )
      {
        yield return DataUtils.GetGroupName( groupDescription );
      }
    }

    /// <summary>
    /// Builds the combined sort order: one entry per group level first, then the custom sorts that
    /// are not group names, then primary keys that match neither. Example: groups [City], custom
    /// sorts [Name desc, City desc], keys [Id] gives City desc, Name desc, Id.
    /// </summary>
    internal static IEnumerable<SortDescription> GetSortOrder( IEnumerable<string> groupNames, IEnumerable<SortDescription> sortOrder, IEnumerable<SortDescription> primaryKeys )
    {
      List<SortDescription> sortOrderWithGroups = new List<SortDescription>();

      // A property name that appears twice in groupNames still produces one entry per occurrence
      // in step 1; the set is used only for membership tests.
      HashSet<string> groupNamesSet = new HashSet<string>( groupNames.Distinct() );

      ILookup<string, SortDescription> sortOrderLookup = sortOrder.ToLookup( item => item.PropertyName );
      ILookup<string, SortDescription> primaryKeyLookup = primaryKeys.ToLookup( item => item.PropertyName );

      // ADD, in order, and, only the first time:

      // 1) the group-by sort descriptions
      foreach( var sortDescriptionName in groupNames )
      {
        // if a custom sort desc exists for this key, use it instead of generating one.
        if( sortOrderLookup.Contains( sortDescriptionName ) )
        {
          // Single throws when the custom sorts contain the same property name more than once.
          sortOrderWithGroups.Add( sortOrderLookup[ sortDescriptionName ].Single() );
        }
        // if no custom group-by sort desc exists, but a primary key exists, use the primary key
        // sort instead. Each group-by clause should be matched with a corresponding sort clause.
        else if( primaryKeyLookup.Contains( sortDescriptionName ) )
        {
          sortOrderWithGroups.Add( primaryKeyLookup[ sortDescriptionName ].Single() );
        }
        // if the sort description is the result of a group-by, generate a sort description from the
        // group-by clause (this will happen in server side group-by reverse queries, since
        // the sort descriptions are obtained from the control, not the group-level descriptions,
        // and, when going up the hierarchy, the upwards sort combination won't contain the
        // group-by descriptor for this level)
        else
        {
          sortOrderWithGroups.Add( new SortDescription( sortDescriptionName, ListSortDirection.Ascending ) );
        }
      }

      // 2) the custom sort order (if and only if, the name does not correspond to any built-in sort)
      foreach( var sortDescription in sortOrder )
      {
        if( !groupNamesSet.Contains( sortDescription.PropertyName ) )
          sortOrderWithGroups.Add( sortDescription );
      }

      // 3) the primary keys (if and only if, the name does not correspond to any built-in sort or custom sort)
      // PrimaryKeySort come last because:
      //   a) if a custom sort corresponds to a group we've already used it
      //   b) if no custom sort exists for a group, we use the primary key instead (already done in 1. above)
      //   c) a primary key sort applied before custom sorts allows you to specify a non-unique sort, and have
      //      the sort results ordered differently on each subsequent query.  This is best illustrated with an example:
      //      Say we would like to sort the results by FirstName, but we want to return a unique set of results, say
      //      we sorted by primary key @ PersonID.  If PersonID was a primary key sort, and PersonID comes BEFORE
      //      FirstName in the sort order, the results will always be sorted by PersonID, each value unique resulting
      //      in undefined ordering behavior relative to FirstName.  This is the reason we must append primary keys @ the end.
      foreach( var sortDescription in primaryKeys )
      {
        string propertyName = sortDescription.PropertyName;
        bool hasSameGroupingName = groupNamesSet.Contains( propertyName );
        bool hasSortOrder = sortOrderLookup.Contains( propertyName );
        if( !hasSameGroupingName && !hasSortOrder )
          sortOrderWithGroups.Add( sortDescription );
      }

      // the resulting sort order contains
      //   1) all (group-by * first-time-sort-only) + (everything that is not a group-by),
      //   2) any custom sorts given for group-bys
      //   3) any asc-sorts for group-bys that don't have an explicit custom sort.
      //   4) any custom sorts
      //   5) non-conflicting primary key sorts
      return sortOrderWithGroups.AsReadOnly();
    }

    /// <summary>
    /// Looks up by name and exact parameter types among instance members, public or not. Static
    /// methods are excluded, and null is returned when the method is neither virtual nor abstract
    /// or no match is found.
    /// </summary>
    private static MethodInfo GetOverridedMethodDefinition( MethodInfo methodInfo, Type derivedType )
    {
      MethodInfo derivedMethodInfo = null;

      if( methodInfo != null && ( methodInfo.IsVirtual || methodInfo.IsAbstract ) )
      {
        if( derivedType != null )
        {
          // Get the method info for the method that overrides methodInfo in the type derivedType.
          string name = methodInfo.Name;
          BindingFlags bindingAttr = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
          Type[] types = methodInfo.GetParameters().Select( parameter => parameter.ParameterType ).ToArray();

          derivedMethodInfo = derivedType.GetMethod( name, bindingAttr, null, types, null );
        }
      }

      return derivedMethodInfo;
    }

    private static MethodInfo GetMethodDefinition( System.Linq.Expressions.Expression lambda )
    {
      LambdaExpression lambdaExpression = lambda as LambdaExpression;
      if( lambdaExpression != null )
      {
        MethodCallExpression callExpression = lambdaExpression.Body as MethodCallExpression;
        if( callExpression != null )
        {
          return callExpression.Method;
        }
      }

      return null;
    }

    /// <summary>
    /// Only PropertyGroupDescription and DataGroupDescription are supported; any other type throws.
    /// </summary>
    private static string GetGroupName( GroupDescription groupDescription )
    {
      PropertyGroupDescription propertyGroupDescription = groupDescription as PropertyGroupDescription;
      if( propertyGroupDescription != null )
        return propertyGroupDescription.PropertyName;

      DataGroupDescription dataGroupDescription = groupDescription as DataGroupDescription;
      if( dataGroupDescription != null )
        return dataGroupDescription.PropertyName;

      throw new ArgumentException( "The specified groupDescription must be a PropertyGroupDescription or DataGroupDescription instance.", "groupDescription" );
    }

    /// <summary>
    /// Reduces a position to an item or a concrete source position. A dummy position follows its
    /// real position when asked to, or else its base; nested base offsets add up and stay
    /// approximate if any of them is. A dependent position yields its item together with its
    /// resolver. The return value is false only for a plain position that is not an ItemPosition.
    /// </summary>
    public static bool ResolvePosition<T>( SourcePosition sourcePosition,
        bool considerRealPosition,
        out SourcePosition resolvedSourcePosition,
        out T resolvedItem,
        out long resolvedOffset,
        out bool approximateOffset,
        out Func<T, SourcePosition> positionResolver )
    {
      bool resolved;

      if( sourcePosition == null )
        throw new ArgumentNullException( "sourcePosition" );

      if( sourcePosition is DummyPosition<T> )
      {
        DummyPosition<T> dummyPosition = (DummyPosition<T>)sourcePosition;
        if( considerRealPosition && ( dummyPosition.RealPosition != null ) )
        {
          // recursive call (to avoid going back and forth)
          resolved = ResolvePosition<T>( dummyPosition.RealPosition, considerRealPosition, out resolvedSourcePosition, out resolvedItem,
              out resolvedOffset, out approximateOffset, out positionResolver );
        }
        else
        {
          if( dummyPosition.BasedOnItem )
          {
            positionResolver = null;
            resolved = true;
            resolvedSourcePosition = null;
            resolvedItem = dummyPosition.BaseItem;
            resolvedOffset = dummyPosition.BaseOffset;
            approximateOffset = dummyPosition.BaseApproximateOffset;
          }
          else
          {
            long innerOffset;
            bool innerApproximateOffset;

            // recursive call (to avoid going back and forth)
            resolved = ResolvePosition<T>( dummyPosition.BaseSourcePosition, considerRealPosition, out resolvedSourcePosition, out resolvedItem,
                out innerOffset, out innerApproximateOffset, out positionResolver );
            // For example, a base offset of 2 on an inner offset of 3 resolves to 5.
            resolvedOffset = dummyPosition.BaseOffset + innerOffset;
            approximateOffset = dummyPosition.BaseApproximateOffset || innerApproximateOffset;
          }
        }
      }
      else if( sourcePosition is DependentPosition<T> )
      {
        DependentPosition<T> dependentPosition = (DependentPosition<T>)sourcePosition;

        resolved = true;
        resolvedItem = dependentPosition.DependentItem;
        resolvedOffset = 0;
        resolvedSourcePosition = null;
        approximateOffset = false;
        positionResolver = dependentPosition.PositionResolver;
      }
      else
      {
        resolvedSourcePosition = sourcePosition;
        positionResolver = null;
        resolvedOffset = 0;
        approximateOffset = false;
        if( sourcePosition is ItemPosition )
        {
          resolvedItem = (T)( (ItemPosition)sourcePosition ).Item;
          resolved = true;
        }
        else
        {
          resolvedItem = default( T );
          resolved = false;
        }
      }

      return resolved;
    }
  }
}
