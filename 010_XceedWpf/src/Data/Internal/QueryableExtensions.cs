using System.Linq;

namespace Xceed.Wpf.Data.Internal
{
  /// <summary>
  /// Query operators applied to the providers' queries.
  /// </summary>
  internal static class QueryableExtensions
  {
    /// <summary>
    /// The query limited to its first count elements.
    /// </summary>
    internal static IQueryable<T> Take<T>( IQueryable<T> source, int count )
    {
      return Queryable.Take( source, count );
    }
  }
}
