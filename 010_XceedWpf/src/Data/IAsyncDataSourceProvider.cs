using System;

namespace Xceed.Wpf.Data
{
  /// <summary>
  /// An asynchronous data source provider; its queries are sent no closer together than
  /// QueryRequestInterval.
  /// </summary>
  internal interface IAsyncDataSourceProvider
  {
    TimeSpan QueryRequestInterval { get; }
  }
}
