using System;
using System.Collections.Generic;

namespace Xceed.Wpf.Data
{
  /// <summary>
  /// Common part of the synchronous and asynchronous enumerators of a data source: the change
  /// notification they raise and the translation of the data source's change events into the
  /// enumerator's own view of the data.
  /// </summary>
  internal interface IDataEnumerator : IDisposable
  {
    event EventHandler<DataChangedEventArgs> DataChanged;

    IEnumerable<DataSourceChangedEventArgs> TransformDataSourceChangedEventArgs( DataSourceContext context, DataSourceChangedEventArgs e );
  }

  /// <summary>
  /// An enumerator of T items whose groups can be expanded and collapsed.
  /// </summary>
  internal interface IDataEnumerator<T> : IDataEnumerator
  {
    bool ExpandGroups( DataSourceContext context );
    T ExpandGroup( DataSourceContext context, T group );
    bool CollapseGroups( DataSourceContext context );
    T CollapseGroup( DataSourceContext context, T group );
  }
}
