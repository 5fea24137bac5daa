/*
 * Abstract description of an item property: whether it can sort, and whether and which custom
 * comparer applies.
 */
using System.Collections;

namespace Xceed.Wpf.Data
{
  internal abstract class DataItemProperty
  {
    public abstract bool CanSort
    {
      get;
    }

    public abstract bool CanUseSortComparer
    {
      get;
    }

    public abstract IComparer SortComparer
    {
      get;
      set;
    }
  }
}
