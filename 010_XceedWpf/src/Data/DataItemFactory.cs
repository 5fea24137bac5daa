/*
 * Abstract contract for building placeholder items of type T from a template, building dummy stat
 * results, and recognising dummy items.
 */
using Xceed.Wpf.Data.Stats;

namespace Xceed.Wpf.Data
{
  internal abstract class DataItemFactory<T>
  {
    protected internal abstract T CreateInstance( T templateItem );
    protected internal abstract StatResults CreateDummyStatResults( StatParameters parameters );
    protected internal abstract bool IsDummy( T item );
  }
}
