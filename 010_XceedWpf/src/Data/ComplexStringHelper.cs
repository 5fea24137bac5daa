/*
 * Resolves dotted member paths with bracketed indexers, such as "Items[2].Name", against a type or
 * a LINQ expression tree. Splitting on '.' and '[' leaves each indexer segment with its closing
 * bracket ("Items", "2]", "Name"), and that bracket is how indexer segments are told apart.
 * GetPropertyInfo walks types only. GetExpressionFromString builds member accesses through
 * GetPropertyField, and can wrap them with GetExpressionWithNullCheck so that a null or throwing
 * step yields null.
 */
using System;
using System.Linq.Expressions;
using System.Reflection;

namespace Xceed.Wpf.Data
{
  internal static class ComplexStringHelper
  {
    /// <summary>
    /// Returns the PropertyInfo of the last named segment, or null as soon as a step cannot be
    /// found. Indexer segments only change the current type, so "Items[2]" yields the PropertyInfo
    /// of Items.
    /// </summary>
    internal static PropertyInfo GetPropertyInfo( Type currentType, string data )
    {
      PropertyInfo propertyInfo = null;

        foreach( string name in data.Split( m_separators ) )
        {

            if( name.Contains( "]" ) )
            {
                Type outType;
                var info = currentType.GetIndexer( out outType );

                if( info == null )
                    return null;
                currentType = info.PropertyType;
            }
            else
            {
                propertyInfo = currentType.GetProperty( name );

                if( propertyInfo == null )
                    return null;

                currentType = propertyInfo.PropertyType;
            }
        }

      return propertyInfo;
    }

    /// <summary>
    /// Infers the path's result type by building the expression without compiling or evaluating it.
    /// If any step is an indexer or a Nullable member, the type is lifted: for example, an int
    /// reached through "Items[0].Count" becomes int?.
    /// </summary>
    internal static Type GetExpressionTypeFromString( string stringToEvaluate, Type dataType )
    {
      ParameterExpression intialExpression = Expression.Parameter( typeof( object ), null );

      bool isNullableExpression;
      Expression expression = GetExpressionFromString( stringToEvaluate, dataType, intialExpression, false, out isNullableExpression );

      if( ( expression == null ) || ( expression.Type == null ) )
        return null;

      if( isNullableExpression &&
          !DataUtils.IsNullableType( expression.Type ) )
      {
        return typeof( Nullable<> ).MakeGenericType( expression.Type );
      }

      return expression.Type;
    }

    /// <summary>
    /// The input is first converted to dataType when its type is not assignable to it. With
    /// isCheckingNull the result is object-typed and isNullableExpression stays false.
    /// </summary>
    internal static Expression GetExpressionFromString( string stringToEvaluate, Type dataType, Expression intialExpression, bool isCheckingNull, out bool isNullableExpression )
    {
      isNullableExpression = false;

      Expression expression = intialExpression;
      if( !dataType.IsAssignableFrom( intialExpression.Type ) )
      {
        expression = Expression.Convert( intialExpression, dataType );
      }

      // A lone "." means the item itself, so no member access is added.
      if( stringToEvaluate == "." )
      {
        return expression;
      }

      string[] stringArray = stringToEvaluate.Split( m_separators );

      if( isCheckingNull )
      {
        expression = GetExpressionWithNullCheck( stringArray, dataType, expression );
      }
      else
      {
        expression = GetPropertyField( expression, stringArray, stringArray.Length - 1, out isNullableExpression );
      }

      return expression;
    }

    /// <summary>
    /// Evaluates each prefix of the path, shortest first and each time from dataExpression again,
    /// and returns null as soon as one prefix is null or throws. Otherwise it returns the full
    /// value boxed as object. For "A.B.C" with A.B null, the result is null rather than a
    /// NullReferenceException on C.
    /// </summary>
    private static Expression GetExpressionWithNullCheck( string[] stringArray, Type dataType, Expression dataExpression )
    {
      // A null object reference that serves both as the failure result and as the sentinel the
      // stored value is compared against.
      Expression returnExpression = Expression.Convert( Expression.Constant( null ), typeof( object ) );

      if( stringArray.Length == 0 )
      {
        return returnExpression;
      }

      // Slot i holds the guarded evaluation of prefix 0..i and nests slot i+1 inside its success
      // branch.
      BlockExpression[] blockExpressionArray = new BlockExpression[ stringArray.Length ];

      var labelTarget = Expression.Label( typeof( Object ), "endLabel" );

      var parameterExpression = Expression.Variable( typeof( Object ), "sampleVar" );

      var revisedPropertyField = GetPropertyField( dataExpression, stringArray, stringArray.Length - 1, out bool isNullableExpression );

      var nullableExpression = revisedPropertyField as Expression;
      var convertExpression = Expression.Convert( nullableExpression, typeof( Object ) ) as Expression; ;

      blockExpressionArray[ blockExpressionArray.Length - 1 ] =
        Expression.Block( revisedPropertyField, convertExpression,
                          Expression.Assign( parameterExpression, convertExpression ) );
      // An exception while reading the member becomes null, which the following check then treats
      // as a stop.
      var catchBlock = Expression.Catch( typeof( Exception ), Expression.Assign( parameterExpression, returnExpression ) );
      var tryCatchExpression = Expression.TryCatch( blockExpressionArray[ blockExpressionArray.Length - 1 ], catchBlock );
      var conditionalExpression = Expression.IfThenElse( Expression.ReferenceEqual( parameterExpression, returnExpression ),
                                                         Expression.Return( labelTarget, returnExpression ),
                                                         Expression.Return( labelTarget, parameterExpression ) );
      blockExpressionArray[ blockExpressionArray.Length - 1 ] = Expression.Block( new ParameterExpression[] { parameterExpression }, tryCatchExpression, conditionalExpression );


      // The levels are built from the deepest outward, because each level embeds the next deeper
      // one as its else branch.
      for( int i = ( stringArray.Length - 2 ); i >= 0; i -= 1 )
      {
        var tempExpression = GetPropertyField( dataExpression, stringArray, i, out isNullableExpression );

        nullableExpression = tempExpression as Expression;

        convertExpression = Expression.Convert( nullableExpression, typeof( Object ) ) as Expression;

        blockExpressionArray[ i ] = Expression.Block( tempExpression, convertExpression ,
                                                      Expression.Assign( parameterExpression, convertExpression ) );
        catchBlock = Expression.Catch( typeof( Exception ), Expression.Assign( parameterExpression, returnExpression ) );
        tryCatchExpression = Expression.TryCatch( blockExpressionArray[ i ], catchBlock );
        conditionalExpression = Expression.IfThenElse( Expression.ReferenceEqual( parameterExpression, returnExpression ),
                                                           Expression.Return( labelTarget, returnExpression ),
                                                           blockExpressionArray[ i + 1 ] );
        blockExpressionArray[ i ] = Expression.Block( new ParameterExpression[] { parameterExpression }, tryCatchExpression, conditionalExpression);
      }

      return Expression.Block( blockExpressionArray[ 0 ], Expression.Label( labelTarget, returnExpression ) );
    }

    /// <summary>
    /// Applies the segments in order and returns the expression after segment index (0-based): for
    /// "A.B.C", index 0 gives A and index 2 gives A.B.C. The flag turns true once any applied
    /// segment is an indexer or has a Nullable type. Returns null for a comma-separated key or an
    /// unknown member, and throws if index is past the last segment.
    /// </summary>
    private static Expression GetPropertyField( Expression dataExpression, string[] stringArray, int index, out bool isNullableExpression )
    {
      isNullableExpression = false;
      int counter = 0;

      foreach( string name in stringArray )
      {

        if( name.IndexOf( ']' ) != -1 )
        {
          int indexEndingBracket = name.IndexOf( ']' );
          string subName = name.Substring( 0, indexEndingBracket );

          if( subName.IndexOf( ',' ) != -1 )
            return null;

          Type indexerParameterType = null;
          PropertyInfo propertyInfo = dataExpression.Type.GetIndexer( out indexerParameterType );

          if( propertyInfo == null )
            throw new InvalidOperationException( "Unable to retrieve the indexer." );

          // The key text is converted to the indexer's first parameter type and embedded as a
          // constant; for example, "2" becomes the int 2.
          object value = System.Convert.ChangeType( subName, indexerParameterType, null );
          dataExpression = Expression.Property( dataExpression, propertyInfo, Expression.Constant( value ) );
          isNullableExpression = true;
        }
        else
        {
          try
          {
            // PropertyOrField throws for an unknown member name, and that is reported to the
            // caller as null.
            dataExpression = Expression.PropertyOrField( dataExpression, name );
          }
          catch( Exception )
          {
            return null;
          }

          if( DataUtils.IsNullableType( dataExpression.Type ) )
          {
            isNullableExpression = true;
          }
        }

        if( counter++ == index )
        {
          return dataExpression;
        }
      }

      throw new InvalidOperationException( "Unable to retrieve the selected property or field." );
    }


    /// <summary>
    /// Picks the first indexed public property in the order GetProperties returns them and outputs
    /// the type of its first index parameter. When the type has no indexer, both the result and the
    /// parameter type are null.
    /// </summary>
    private static PropertyInfo GetIndexer( this Type type, out Type indexerParameterType )
    {
      indexerParameterType = null;

      var indexers = new System.Collections.ObjectModel.ObservableCollection<PropertyInfo>();
      var properties = type.GetProperties();

      if( ( properties != null )
          && ( properties.Length > 0 ) )
      {
        // Go through the properties and take out all of the indexed properties.
        foreach( var aProperty in properties )
        {
            if( aProperty.GetIndexParameters().Length > 0 )
            {
                indexers.Add( aProperty );
            }
        }

        if( indexers.Count > 0 )
        {
            var indexerIndex = 0;
            var indexerParameterIndex = 0;

            var parameters = indexers[ indexerIndex ].GetIndexParameters();
            indexerParameterType = parameters[ indexerParameterIndex ].ParameterType;

            return indexers[ indexerIndex ];
        }
      }

      return null;
    }

    private static char[] m_separators = new char[] { '.', '[' };
  }
}
