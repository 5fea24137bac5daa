namespace Xceed.Wpf.Data
{
  /// <summary>
  /// Gives the data source context (grouping, sorting, filtering) currently in force.
  /// </summary>
  internal interface IContextHelper
  {
    DataSourceContext GetContext();
  }
}
