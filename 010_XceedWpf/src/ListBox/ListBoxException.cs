using System;

namespace Xceed.Wpf.ListBox
{
  public class ListBoxException : Exception
  {
    public ListBoxException()
    {
    }

    public ListBoxException( string message )
      : base( message )
    {
    }

    public ListBoxException( string message, Exception innerException )
      : base( message, innerException )
    {
    }
  }
}
