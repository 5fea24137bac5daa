using System;

namespace Xceed.Wpf.Data
{
  /// <summary>
  /// A source that tells when items of the data source were added, removed, replaced or changed.
  /// </summary>
  public interface INotifyDataSourceChanged
  {
    event EventHandler<DataSourceChangedEventArgs> DataSourceChanged;
  }
}
