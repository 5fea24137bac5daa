/*
 * Computes an average from two prerequisite stat functions over the same source property, a sum
 * and a count, instead of accumulating values itself. Initialize picks the result type from the
 * source property type, and InitializePrerequisites receives the sum and count results. GetResult
 * divides them as double or decimal. Reset clears the stored sum and count.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;

namespace Xceed.Wpf.Data.Stats
{
  public class AverageFunction : StatFunction
  {
    // Fields
    private object m_count;
    private object m_sum;
    private StatFunction[] m_prerequisites;
    private TypeCode m_resultType;

    // Constructors
    public AverageFunction()
      : base()
    {
    }

    public AverageFunction( string resultPropertyName, string sourcePropertyName )
      : base( resultPropertyName, sourcePropertyName )
    {
    }

    // Properties
    protected internal override bool RequiresAccumulation
    {
      get
      {
        // Nothing is accumulated here; Accumulate is empty and the result comes from the
        // prerequisites.
        return false;
      }
    }

    protected internal override StatFunction[] PrerequisiteFunctions
    {
      get
      {
        StatFunction[] prerequisites = m_prerequisites;

        if( prerequisites == null )
        {
          // InitializePrerequisites relies on this order, reading index 0 as the sum and index 1
          // as the count.
          prerequisites = new StatFunction[]
          {
            new SumFunction( "AverageFunction.Sum", this.SourcePropertyName ),
            new CountFunction( "AverageFunction.Count", this.SourcePropertyName )
          };

          // Cached only once the function is sealed; before that, each read builds a fresh pair
          // from the current SourcePropertyName.
          if( this.IsSealed )
          {
            m_prerequisites = prerequisites;
          }
        }
        return prerequisites;
      }
    }
    // Methods
    protected internal override void Validate()
    {
      base.Validate();

      this.ValidateSourcePropertyName( 1 );
    }

    protected override void Initialize( Type[] sourcePropertyTypes )
    {
      base.Initialize( sourcePropertyTypes );

      TypeCode sumType = Type.GetTypeCode( sourcePropertyTypes[ 0 ] );
      // Integral and floating types average as double, and decimal as decimal. Any other type code
      // leaves m_resultType as it was, TypeCode.Empty if never set, and GetResult then yields a
      // null value.
      switch( sumType )
      {
        case TypeCode.Char:
        case TypeCode.SByte:
        case TypeCode.Byte:
        case TypeCode.Int16:
        case TypeCode.UInt16:
        case TypeCode.Int32:
        case TypeCode.UInt32:
        case TypeCode.Int64:
        case TypeCode.UInt64:
        case TypeCode.Single:
        case TypeCode.Double:
          m_resultType = TypeCode.Double;
          break;

        case TypeCode.Decimal:
          m_resultType = TypeCode.Decimal;
          break;
      }
    }

    protected internal override void InitializePrerequisites( StatResult[] prerequisitesValues )
    {
      if( prerequisitesValues.Length != 2 )
        throw new InvalidOperationException( "The prerequisites initializers do not match the PrerequisiteFunctions." );

      m_sum = prerequisitesValues[ 0 ].Value;
      m_count = prerequisitesValues[ 1 ].Value;
    }

    protected internal override void Reset()
    {
      m_sum = null;
      m_count = null;
    }

    protected internal override void Accumulate( object[] values )
    {
    }

    protected internal override StatResult GetResult()
    {
      object averageValue = null;

      switch( m_resultType )
      {
        case TypeCode.Double:
          double countDoubleValue = Convert.ToDouble( m_count, CultureInfo.InvariantCulture );

          // A zero count throws rather than producing NaN or infinity; for example, a sum of 10
          // over a count of 4 gives 2.5.
          if( countDoubleValue == 0 )
          {
            throw new DivideByZeroException();
          }

          averageValue = ( Convert.ToDouble( m_sum, CultureInfo.InvariantCulture ) ) / countDoubleValue;
          break;

        case TypeCode.Decimal:
          decimal countDecimalValue = Convert.ToDecimal( m_count, CultureInfo.InvariantCulture );

          if( countDecimalValue == 0 )
          {
            throw new DivideByZeroException();
          }

          averageValue = ( Convert.ToDecimal( m_sum, CultureInfo.InvariantCulture ) ) / countDecimalValue;
          break;
      }

      return new StatResult( averageValue );
    }
  }
}
