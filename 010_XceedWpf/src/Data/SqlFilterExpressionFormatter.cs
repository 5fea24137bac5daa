/*
 * Formats a filter expression as a parameterized SQL-style condition string. GetResult runs the
 * base visitor, whose root comes from GetFirstExpression after FilterExpressionPreProcessor has
 * rewritten it for the data source provider. Each leaf comparison becomes a field id, an operator
 * and a value, while member names and values are collected into the Fields and Parameters lists.
 * The text and both lists are then handed to a SqlFilterExpressionResult. Subclasses can override
 * the ids, the null literal and the empty-result text.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Xceed.Wpf.Data
{
  public abstract class SqlFilterExpressionFormatter : FilterExpressionFormatter
  {
    #region Members

    private DataSourceProvider m_dataSourceProvider;

    private List<KeyValuePair<string, object>> m_parameters = new List<KeyValuePair<string, object>>();
    private FilterExpressionPreProcessorResult m_result;
    private int m_parameterNumber;
    private List<KeyValuePair<string, string>> m_fields = new List<KeyValuePair<string, string>>();
    private int m_fieldNumber;

    #endregion //Members

    #region Constructors

    protected SqlFilterExpressionFormatter( FilterExpressionBase expression, DataSourceProvider dataSourceProvider )
      : base( expression )
    {
      if( dataSourceProvider == null )
        throw new ArgumentNullException( "dataSourceProvider" );

      m_dataSourceProvider = dataSourceProvider;
    }

    #endregion //Constructors

    #region Properties

    protected List<KeyValuePair<string, object>> Parameters
    {
      get
      {
        return m_parameters;
      }
    }

    protected List<KeyValuePair<string, string>> Fields
    {
      get
      {
        return m_fields;
      }
    }

    #endregion //Properties

    #region Methods

    public SqlFilterExpressionResult GetResult()
    {
      // Visit must run first, because m_result is assigned only in GetFirstExpression.
      Visit();

      // When preprocessing reports TargetNone, the clause from GetEmptyResultExpression, 1 <> 1 by
      // default, is appended so that no row matches.
      if( m_result.Target == PreProcessResult.TargetNone )
      {
        PartialResult.Append( GetEmptyResultExpression() );
      }

      return new SqlFilterExpressionResult( PartialResult.ToString(), m_parameters, m_fields );
    }

    protected override void Initialize()
    {
      m_parameters.Clear();
      m_parameterNumber = 0;

      base.Initialize();
    }

    protected sealed override FilterExpressionBase GetFirstExpression()
    {
      var preprocessor = new FilterExpressionPreProcessor( base.GetFirstExpression(), m_dataSourceProvider );
      m_result = preprocessor.GetResult();
      return m_result.Expression;
    }

    protected override string GetFormat()
    {
      // {0}: expression.
      return "({0})";
    }

    protected override string GetFormat( FilterExpression expression )
    {
      // Expected result:
      // Foo.Bar = 1.
      // {0}: member name.
      // {1}: filter operator.
      // {2}: value.
      return "{0} {1} {2}";
    }

    protected override string GetFormat( AndFilterExpression expression )
    {
      return GetFormat( expression, "And" );
    }

    protected override string GetFormat( OrFilterExpression expression )
    {
      return GetFormat( expression, "Or" );
    }

    protected override string GetFormat( NotFilterExpression expression )
    {
      return "Not {0}";
    }

    protected override string GetMemberName( FilterExpression expression )
    {
      var memberName = expression.MemberName;

      var result = CreateNewFieldId();
      m_fields.Add( new KeyValuePair<string, string>( result, memberName ) );
      return result;
    }

    protected override string GetFilterOperator( FilterExpression expression )
    {
      switch( expression.FilterOperator )
      {
        case FilterOperator.Equal:

          // A null value turns equality into is, matching the null literal that GetValue writes:
          // Foo = null becomes @field0 is null.
          if( expression.Value == null )
            return "is";

          return "=";

        case FilterOperator.NotEqual:

          if( expression.Value == null )
            return "is not";

          return "<>";

        case FilterOperator.GreaterThan:
          return ">";

        case FilterOperator.GreaterThanOrEqual:
          return ">=";

        case FilterOperator.LessThan:
          return "<";

        case FilterOperator.LessThanOrEqual:
          return "<=";

        // Any operator other than the six above cannot be written in this form and throws
        // ArgumentException.
        default:
          throw new ArgumentException( "An unknown filter operator has been specified.", "expression" );
      }
    }

    protected override string GetValue( FilterExpression expression )
    {
      var value = expression.Value;

      if( value == null )
        return GetNullValue();

      var parameter = CreateNewParameterId();

      m_parameters.Add( new KeyValuePair<string, object>( parameter, value ) );

      return parameter;
    }

    protected override string GetNullValue()
    {
      return "null";
    }

    protected virtual string GetEmptyResultExpression()
    {
      return "1 <> 1";
    }

    protected virtual string CreateNewParameterId()
    {
      var result = "{" + m_parameterNumber.ToString() + "}";
      m_parameterNumber++;
      return result;
    }

    protected virtual string CreateNewFieldId()
    {
      var result = "@field" + m_fieldNumber.ToString();
      m_fieldNumber++;
      return result;
    }

    /// <summary>
    /// Emits one placeholder per child, joined by the operator word; three children joined with And
    /// give {0} And {1} And {2}.
    /// </summary>
    private static string GetFormat( FilterExpressionOperator expression, string operatorGlyph )
    {
      // Expected result:
      // Fred.Joe And Bar.Foo And Slurm.Bender
      // {0}: left expression.
      // {1}: right expression.

      var builder = new StringBuilder();
      var count = expression.ChildExpressions.Count;

      for( var i = 0; i < count; i++ )
      {
        if( i > 0 )
        {
          builder.Append( " " ).Append( operatorGlyph ).Append( " " );
        }

        builder.Append( "{" ).Append( i ).Append( "}" );
      }

      return builder.ToString();
    }

    #endregion //Methods
  }
}
