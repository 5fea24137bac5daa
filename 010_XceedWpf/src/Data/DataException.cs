/*
 * Exception type for data-module errors; all three constructors pass their arguments straight to
 * Exception.
 */
using System;

namespace Xceed.Wpf.Data
{
  public class DataException : Exception
  {
    public DataException()
        : base()
    {
    }

    public DataException( string message )
        : base( message )
    {
    }

    public DataException( string message, Exception innerException )
        : base( message, innerException )
    {
    }
  }
}
