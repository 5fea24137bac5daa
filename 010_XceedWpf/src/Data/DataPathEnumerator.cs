/*
 * Adapts a child enumerator of RawDataItem values into an enumerator of DataPath values.
 * Conversion in both directions, with the data source context, is delegated to the helper given at
 * construction, and a null helper is rejected there.
 */
using System;

namespace Xceed.Wpf.Data
{
  internal class DataPathEnumerator : ConversionEnumerator<RawDataItem, DataPath>
  {
    #region CONSTRUCTORS

    internal DataPathEnumerator( IAsyncEnumerator childEnumerator, IContextualConvertHelper<RawDataItem, DataPath> converterHelper )
      :
      base( childEnumerator )
    {
      if( converterHelper == null )
        throw new ArgumentNullException( "converterHelper" );

      m_converterHelper = converterHelper;
    }

    #endregion

    #region PROTECTED METHODS

    protected override DataPath Convert( DataSourceContext context, RawDataItem value )
    {
      return m_converterHelper.Convert( context, value );
    }

    protected override RawDataItem ConvertBack( DataSourceContext context, DataPath value )
    {
      return m_converterHelper.ConvertBack( context, value );
    }

    #endregion

    #region PRIVATE FIELDS

    private readonly IContextualConvertHelper<RawDataItem, DataPath> m_converterHelper;

    #endregion

  }
}
