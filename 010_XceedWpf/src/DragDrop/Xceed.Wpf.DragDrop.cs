namespace Xceed.Wpf.DragDrop
{
  /// <summary>
  /// Byte-backed cursor choice for drag feedback; values through Wait match the standard cursor
  /// set, and Custom is never assigned natively.
  /// </summary>
  public enum DragDropCursor : byte
  {
      //
      // Summary:
      //     No cursor.
      None = 0,
      //
      // Summary:
      //     Standard arrow.
      Arrow = 1,
      //
      // Summary:
      //     Standard arrow containing a small eraser.
      Eraser = 2,
      //
      // Summary:
      //     Hand.
      Hand = 3,
      //
      // Summary:
      //     Standard arrow and question mark.
      Help = 4,
      //
      // Summary:
      //     I-Beam.
      IBeam = 5,
      //
      // Summary:
      //     (No symbol) drawn over another cursor.
      No = 6,
      //
      // Summary:
      //     Cursor for sizing the bottom edge of a window; points north and south.
      SizeNS = 7,
      //
      // Summary:
      //     Cursor for sizing the right edge of a window; points west and east.
      SizeWE = 8,
      //
      // Summary:
      //     Pen cursor used in tablet computing.
      Stylus = 9,
      //
      // Summary:
      //     Hourglass.
      Wait = 10,
      //
      // Summary:
      //     Custom cursor, built from the System.Windows.Input.Cursor.DragCursor property
      //     on the System.Windows.GiveFeedbackEventArgs class. This cursor is never assigned
      //     natively.
      Custom = 11
  }
}
