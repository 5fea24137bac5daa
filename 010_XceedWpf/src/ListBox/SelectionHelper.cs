using System;
using System.Collections.Generic;
using Xceed.Wpf.Data;

namespace Xceed.Wpf.ListBox
{
  internal static class SelectionHelper
  {
    internal static SelectionRange FindSelectionRangeForPath( IDataSourceWrapperHelper dataHelper, DataPath dataPath, IList<SelectionRange> selectedRanges )
    {
      Int32 rangesCount = selectedRanges.Count;
      // When several ranges contain the path, the one added last wins.
      for( Int32 i = rangesCount - 1; i >= 0; i-- )
      {
        // Iterate the SelectedRange backward so that, if ChildListDataRanges are involved,
        // we start by a Group and not by one of its children ( items )
        SelectionRange selectedRange = selectedRanges[ i ];

        if( selectedRange.Contains( dataPath ) )
          return selectedRange;
      }

      return null;
    }
  }
}
