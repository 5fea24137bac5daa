/*
 * Event data carrying which kind of source change occurred; the value is set once by the internal
 * constructor.
 */
using System;

namespace Xceed.Wpf.Data
{
  internal class SourceChangedEventArgs : EventArgs
  {
    // Constructors

    internal SourceChangedEventArgs( SourceChangedType changeType )
    {
      SourceChangeType = changeType;
    }

    // Properties

    public SourceChangedType SourceChangeType { get; private set; }
  }
}
