/*
 * Abstract keyed view over an item's DataItemProperty entries. Subclasses supply the name lookup,
 * enumeration and Count, and the non-generic enumerator forwards to the generic one.
 */
using System.Collections;
using System.Collections.Generic;

namespace Xceed.Wpf.Data
{
  internal abstract class ItemPropertiesCollection : IEnumerable<DataItemProperty>
  {
    public abstract DataItemProperty this[ string propName ]
    {
      get;
    }

    #region IEnumerable<DataItemProperty> Members

    public abstract IEnumerator<DataItemProperty> GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator()
    {
      return GetEnumerator();
    }

    public abstract int Count
    {
      get;
    }

    #endregion
  }
}
