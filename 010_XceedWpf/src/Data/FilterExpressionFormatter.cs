/*
 * Turns a filter expression tree into text by visiting it and building the output in one shared
 * StringBuilder. Leaves are rendered as member, operator and value through overridable Get* hooks.
 * And, Or and Not nodes set aside the text built so far, render each child on its own, restore the
 * saved text and append the combined result. Every appended result is wrapped by the parameterless
 * GetFormat, which uses parentheses by default, so nested operators come out fully bracketed.
 */
using System;
using System.Text;

namespace Xceed.Wpf.Data
{
  public abstract class FilterExpressionFormatter : FilterExpressionVisitor
  {
    protected FilterExpressionFormatter()
    {
    }

    protected FilterExpressionFormatter( FilterExpressionBase expression )
      : base( expression )
    {
    }

    private StringBuilder m_partialResult = new StringBuilder();

    protected StringBuilder PartialResult
    {
      get
      {
        return m_partialResult;
      }
    }

    /// <summary>
    /// Empties the builder so text from an earlier pass is not carried into the next one.
    /// </summary>
    protected override void Initialize()
    {
      m_partialResult.Clear();

      base.Initialize();
    }

    protected virtual string GetFormat()
    {
      return "({0})";
    }

    /// <summary>
    /// Text operators use a method-call shape and the rest are infix, e.g. "{Name}.StartsWith( 'A'
    /// )" versus "{Age} &gt; 5".
    /// </summary>
    protected virtual string GetFormat( FilterExpression expression )
    {
      var filterOperator = expression.FilterOperator;
      switch( filterOperator )
      {
        case FilterOperator.StartsWith:
        case FilterOperator.EndsWith:
        case FilterOperator.Contains:
        case FilterOperator.ContainedIn:
          return "{0}.{1}( {2} )";
        default:
          return "{0} {1} {2}";
      }
    }

    protected virtual string GetFormat( AndFilterExpression expression )
    {
      return GetFormat( expression, "And" );
    }

    protected virtual string GetFormat( OrFilterExpression expression )
    {
      return GetFormat( expression, "Or" );
    }

    protected virtual string GetFormat( NotFilterExpression expression )
    {
      return "Not {0}";
    }

    protected virtual string GetMemberName( FilterExpression expression )
    {
      // Doubled braces are literal in string.Format, so member Age is rendered as {Age}.
      return string.Format( "{{{0}}}", expression.MemberName );
    }

    protected virtual string GetFilterOperator( FilterExpression expression )
    {
      switch( expression.FilterOperator )
      {
        case FilterOperator.Equal:
          return "==";

        case FilterOperator.NotEqual:
          return "!=";

        case FilterOperator.GreaterThan:
          return ">";

        case FilterOperator.GreaterThanOrEqual:
          return ">=";

        case FilterOperator.LessThan:
          return "<";

        case FilterOperator.LessThanOrEqual:
          return "<=";

        case FilterOperator.StartsWith:
          return "StartsWith";

        case FilterOperator.EndsWith:
          return "EndsWith";

        case FilterOperator.Contains:
          return "Contains";

        case FilterOperator.ContainedIn:
          return "ContainedIn";

        default:
          return "?";
      }
    }

    /// <summary>
    /// Strings are quoted and DateTime values wrapped in hashes; null goes through GetNullValue so
    /// a subclass can change only that token.
    /// </summary>
    protected virtual string GetValue( FilterExpression expression )
    {
      var value = expression.Value;

      if( value == null )
        return GetNullValue();

      if( value is string )
        return string.Format( "'{0}'", value );

      if( value is DateTime)
        return string.Format( "#{0}#", value );

      return value.ToString();
    }

    protected virtual string GetNullValue()
    {
      return "#null#";
    }

    protected internal override void Visit( FilterExpression expression )
    {
      var name = GetMemberName( expression );
      var filterOperator = GetFilterOperator( expression );
      var value = GetValue( expression );

      var result = string.Format( GetFormat( expression ), name, filterOperator, value );

      AppendExpressionResult( result );
    }

    protected internal override void Visit( AndFilterExpression expression )
    {
      var format = GetFormat( expression );

      Visit( expression, format );
    }

    protected internal override void Visit( OrFilterExpression expression )
    {
      var format = GetFormat( expression );

      Visit( expression, format );
    }

    /// <summary>
    /// The text of earlier siblings is saved and cleared first, so after the child is visited the
    /// builder holds only the child's text; the saved text is put back before this node's result is
    /// appended.
    /// </summary>
    protected internal override void Visit( NotFilterExpression expression )
    {
      var before = FlushPartialResult();

      base.Visit( expression.ChildExpression );

      var within = FlushPartialResult();
      PartialResult.Append( before );

      var result = string.Format( GetFormat( expression ), within );

      AppendExpressionResult( result );
    }

    /// <summary>
    /// Example: And(A, B) gets the format "{0} And {1}", each child renders alone as "(A)" and
    /// "(B)", and the result "(A) And (B)" is wrapped again into "((A) And (B))".
    /// </summary>
    private void Visit( FilterExpressionOperator expression, string format )
    {
      var count = expression.ChildExpressions.Count;
      var childResults = new string[ count ];
      var before = FlushPartialResult();

      for( int i = 0; i < count; i++ )
      {
        base.Visit( expression.ChildExpressions[ i ] );
        childResults[ i ] = FlushPartialResult();
      }

      PartialResult.Append( before );

      var result = string.Format( format, childResults );

      AppendExpressionResult( result );
    }

    /// <summary>
    /// Returns the builder's text and empties it, which lets a node capture exactly what one child
    /// appended.
    /// </summary>
    private string FlushPartialResult()
    {
      var partialResult = PartialResult;
      var result = partialResult.ToString();

      partialResult.Clear();

      return result;
    }

    private void AppendExpressionResult( string result )
    {
      var format = GetFormat();

      PartialResult.AppendFormat( format, result );
    }

    /// <summary>
    /// Three children with "Or" give "{0} Or {1} Or {2}"; zero children give an empty format.
    /// </summary>
    private static string GetFormat( FilterExpressionOperator expression, string operatorGlyph )
    {
      var builder = new StringBuilder();
      var count = expression.ChildExpressions.Count;

      for( int i = 0; i < count; i++ )
      {
        if( i > 0 )
        {
          builder.Append( " " ).Append( operatorGlyph ).Append( " " );
        }

        builder.Append( "{" ).Append( i ).Append( "}" );
      }

      return builder.ToString();
    }
  }
}
