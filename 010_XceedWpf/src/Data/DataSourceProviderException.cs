/*
 * Exception type with the three standard constructors, passing message and inner exception through
 * to Exception.
 */
namespace Xceed.Wpf.Data
{
  using System;

  public class DataSourceProviderException : Exception
  {
    public DataSourceProviderException()
    {
    }

    public DataSourceProviderException( string message )
      : base( message )
    {
    }

    public DataSourceProviderException( string message, Exception innerException )
      : base( message, innerException )
    {
    }
  }
}
