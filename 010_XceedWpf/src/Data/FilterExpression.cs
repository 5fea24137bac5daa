using System;
using System.Diagnostics;
using Xceed.Wpf.Compatibility;

namespace Xceed.Wpf.Data
{
  /// <summary>
  /// Provides a filter expression by comparing a specific value to a field.
  /// </summary>
  /// <remarks>
  /// Represents the standard constant comparison expression. In most cases
  /// this expression will translate to an "x.Source = Field op Value" expression.
  /// There are special cases invovling strings and sometimes dates mappped to DateTime
  /// properties.
  /// </remarks>
  [DebuggerDisplay( "FilterBy = {DebuggerDisplayString}" )]
  public sealed class FilterExpression : FilterExpressionBase
  {
    #region Constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="FilterExpression"/> class
    /// using the specified memberName, filterOperator, and value.
    /// </summary>
    /// <param name="memberName">The name of the member.</param>
    /// <param name="filterOperator">The filter expression operator.</param>
    /// <param name="value">The value to compare.</param>
    public FilterExpression( String memberName, FilterOperator filterOperator, Object value )
      : this( memberName, filterOperator, value, null, null )
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="FilterExpression"/> class
    /// using the specified memberName, filterOperator, value, and isCaseSensitive.
    /// </summary>
    /// <param name="memberName">The name of the member.</param>
    /// <param name="filterOperator">The filter expression operator.</param>
    /// <param name="value">The value to compare.</param>
    /// <param name="isCaseSensitive">A value indicating whether the expression filter is case sensitive.</param>
    public FilterExpression( String memberName, FilterOperator filterOperator, String value, Boolean? isCaseSensitive )
      : this( memberName, filterOperator, value, isCaseSensitive, null )
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="FilterExpression"/> class
    /// using the specified memberName, filterOperator, value, and isTimeSensitive.
    /// </summary>
    /// <param name="memberName">The name of the member.</param>
    /// <param name="filterOperator">The filter expression operator.</param>
    /// <param name="value">The value to compare.</param>
    /// <param name="isTimeSensitive">A value indicating whether the expression filter should take into account the DateTime's time.</param>
    public FilterExpression( String memberName, FilterOperator filterOperator, DateTime value, Boolean? isTimeSensitive )
      : this( memberName, filterOperator, value, null, isTimeSensitive )
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="FilterExpression"/> class.
    /// </summary>
      public FilterExpression()
      : base()
      {
      }

    /// <summary>
    /// Case sensitivity only applies to string values and time sensitivity to DateTime values; the
    /// public constructors only offer each flag with the matching value type.
    /// </summary>
    internal FilterExpression( String memberName, FilterOperator filterOperator, Object value, Boolean? isCaseSensitive, Boolean? isTimeSensitive )
    {
      this.Initialize( memberName, filterOperator, value, isCaseSensitive, isTimeSensitive );
    }

    private FilterExpression( FilterExpression copy )
    {
      this.Initialize( copy.MemberName, copy.FilterOperator, copy.Value, copy.IsCaseSensitive, copy.IsTimeSensitive );
    }
    #endregion Constructors

    #region Public Properties

    public String MemberName
    {
      get
      {
        return m_memberName;
      }
      set
      {
        if( this.IsFrozen )
          throw new InvalidOperationException( "A FilterExpression cannot be modified once it has been frozen." );

        // Setters throw once the expression is frozen. FreezeOverride first checks that MemberName
        // is not blank and that the operator is a defined enum value.
        if( value != m_memberName )
          m_memberName = value;
      }
    }

    public FilterOperator FilterOperator
    {
      get
      {
        return m_operator;
      }
      set
      {
        if( this.IsFrozen )
          throw new InvalidOperationException( "A FilterExpression cannot be modified once it has been frozen." );

        if( value != m_operator )
          m_operator = value;
      }
    }

    public Object Value
    {
      get
      {
        return m_value;
      }
      set
      {
        if( this.IsFrozen )
          throw new InvalidOperationException( "A FilterExpression cannot be modified once it has been frozen." );

        // For Value this is a reference comparison, so two equal boxed values still count as
        // different.
        if( value != m_value )
          m_value = value;
      }
    }

    public Boolean? IsCaseSensitive
    {
      get
      {
        return m_isCaseSensitive;
      }
      set
      {
        if( this.IsFrozen )
          throw new InvalidOperationException( "A FilterExpression cannot be modified once it has been frozen." );

        if( value != m_isCaseSensitive )
          m_isCaseSensitive = value;
      }
    }

    public Boolean? IsTimeSensitive
    {
      get
      {
        return m_isTimeSensitive;
      }
      set
      {
        if( this.IsFrozen )
          throw new InvalidOperationException( "A FilterExpression cannot be modified once it has been frozen." );

        if( value != m_isTimeSensitive )
          m_isTimeSensitive = value;
      }
    }
    #endregion Public Properties

    #region Overrides of FilterExpressionBase

    /// <summary>
    /// Only MemberName feeds the hash, so expressions that differ only in operator or value land in
    /// the same bucket. The hash also changes if MemberName is set before freezing.
    /// </summary>
    public override Int32 GetHashCode()
    {
      if( m_memberName == null )
        return 0;

      return m_memberName.GetHashCode();
    }

    public override Boolean Equals( Object obj )
    {
      if( this == obj ) // use == in the outer Equals method -- caller may pass a null, but this works fine.
        return true;

      var other = obj as FilterExpression;

      if( other == null )
        return false;

      // A cheap early exit; full equality still checks the operator, both flags, the name and the
      // value.
      if( other.GetHashCode() != this.GetHashCode() )
        return false;

      if( !object.Equals( other.FilterOperator, this.FilterOperator ) )
        return false;

      if( !object.Equals( other.IsCaseSensitive, this.IsCaseSensitive ) )
        return false;

      if( !object.Equals( other.IsTimeSensitive, this.IsTimeSensitive ) )
        return false;

      if( !object.Equals( other.MemberName, this.MemberName ) )
        return false;

      // Values are compared with object.Equals, so boxed numbers of different types, such as 1 and
      // 1L, are not equal.
      return object.Equals( other.Value, this.Value );
    }

    internal override FilterExpressionBase Clone()
    {
      return new FilterExpression( this );
    }

    [DebuggerStepThrough]
    internal override void Accept( FilterExpressionVisitor visitor )
    {
      if( visitor != null )
        visitor.Visit( this );
    }

    internal override void FreezeOverride()
    {
      if( StringHelper.IsNullOrWhiteSpace( m_memberName ) )
        throw new InvalidOperationException( "A MemberName must be specified in order for the FilterExpression to be valid." );

      // Enum.IsDefined rejects casts of undefined numbers to FilterOperator, so only named
      // operators can be frozen.
      if( !Enum.IsDefined( typeof( FilterOperator ), m_operator ) )
        throw new InvalidOperationException( "A FilterOperator must be specified in order for the FilterExpression to be valid." );

      base.FreezeOverride();
    }
    #endregion Overrides of FilterExpressionBase

    #region Methods

    private void Initialize( String memberName, FilterOperator filterOperator, Object value, Boolean? isCaseSensitive, Boolean? isTimeSensitive )
    {
      m_memberName = memberName;
      m_operator = filterOperator;
      m_value = value;
      m_isCaseSensitive = isCaseSensitive;
      m_isTimeSensitive = isTimeSensitive;
    }
    #endregion Methods

    #region Readonly Fields

    private String m_memberName;
    private FilterOperator m_operator;
    private Object m_value;
    private Boolean? m_isCaseSensitive;
    private Boolean? m_isTimeSensitive;
    #endregion Readonly Fields
  }
}
