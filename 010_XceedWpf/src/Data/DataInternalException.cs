/*
 * Exception type for unexpected internal failures. The parameterless constructor and the one
 * taking only an inner exception supply the fixed default message. The other two pass the caller's
 * message through unchanged.
 */
using System;

namespace Xceed.Wpf.Data
{
  public class DataInternalException : Exception
  {
    private const string DefaultMessage = "An unexpected internal failure occurred in the Xceed Data Services module.";

    public DataInternalException()
      : this( DataInternalException.DefaultMessage )
    {
    }

    public DataInternalException( string message )
      : base( message )
    {
    }

    public DataInternalException( Exception innerException )
      : this( DataInternalException.DefaultMessage, innerException )
    {
    }

    public DataInternalException( string message, Exception innerException )
      : base( message, innerException )
    {
    }
  }
}
