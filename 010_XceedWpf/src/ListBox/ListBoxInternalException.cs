using System;

namespace Xceed.Wpf.ListBox
{
  /// <summary>
  /// Failure of the data layer itself; the parameterless and exception-only forms use the default
  /// message.
  /// </summary>
  public class ListBoxInternalException : Exception
  {
    private const string DefaultMessage = "An unexpected internal failure occurred in the Xceed ListBox module.";

    public ListBoxInternalException()
      : this( ListBoxInternalException.DefaultMessage )
    {
    }

    public ListBoxInternalException( string message )
      : base( message )
    {
    }

    public ListBoxInternalException( Exception innerException )
      : this( ListBoxInternalException.DefaultMessage, innerException )
    {
    }

    public ListBoxInternalException( string message, Exception innerException )
      : base( message, innerException )
    {
    }
  }
}
