/*
 * Abstract GroupDescription that adds a settable sort comparer and property name, both starting
 * null and never validated.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections;

namespace Xceed.Wpf.Data
{
  internal abstract class DataGroupDescription : GroupDescription
  {
    public IComparer SortComparer
    {
      get;
      set;
    }

    public string PropertyName
    {
      get;
      set;
    }

    protected DataGroupDescription()
    {
    }
  }
}
