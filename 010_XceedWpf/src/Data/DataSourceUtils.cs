/*
 * Defines the key that identifies a statistics request and the wrapper for its answer.
 * StatParameters bundles the statistic functions with a target data path and an optional context.
 * It gives them value equality, so two requests for the same statistics at the same place compare
 * equal even when built from different function instances. Function equivalence is delegated to
 * StatFunction.AreEquivalents and GetEquivalenceKey through one shared comparer. StatResults only
 * carries the results back.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Xceed.Wpf.Data
{
  internal struct StatParameters
  {
    /// <summary>
    /// One comparer instance, shared by every Equals call; it holds no state.
    /// </summary>
    private static readonly StatFunctionComparer StatFunctionComparerInstance = new StatFunctionComparer();
    /// <summary>
    /// Lets SequenceEqual compare functions by equivalence instead of by reference. Its hash is the
    /// same equivalence key that GetHashCode below XORs together.
    /// </summary>
    private class StatFunctionComparer : IEqualityComparer<Xceed.Wpf.Data.Stats.StatFunction>
    {
      public int GetHashCode(Xceed.Wpf.Data.Stats.StatFunction obj)
      {
        return obj.GetEquivalenceKey();
      }

      public bool Equals(Xceed.Wpf.Data.Stats.StatFunction x, Xceed.Wpf.Data.Stats.StatFunction y)
      {
        return Xceed.Wpf.Data.Stats.StatFunction.AreEquivalents(x, y);
      }
    }

    private IEnumerable<Xceed.Wpf.Data.Stats.StatFunction> m_statFunctions;
    private DataPath m_targetPath;
    private DataSourceContext m_context;
    /// <summary>
    /// Lazily computed hash, null until GetHashCode first runs.
    /// </summary>
    private int? m_hashCode;

    internal StatParameters(IEnumerable<Xceed.Wpf.Data.Stats.StatFunction> statFunctions): this(statFunctions, (DataSourceContext)null)
    {
    }

    internal StatParameters(IEnumerable<Xceed.Wpf.Data.Stats.StatFunction> statFunctions, DataPath targetPath): this(statFunctions, targetPath, (DataSourceContext)null)
    {
    }

    internal StatParameters(IEnumerable<Xceed.Wpf.Data.Stats.StatFunction> statFunctions, DataSourceContext context): this(statFunctions, DataPath.Empty, context)
    {
    }

    /// <summary>
    /// The chained this() zeroes every field first, as a struct constructor must before it may call
    /// the property setters. A null targetPath throws, while a null context is allowed. The shorter
    /// overloads fill in DataPath.Empty and null.
    /// </summary>
    internal StatParameters(IEnumerable<Xceed.Wpf.Data.Stats.StatFunction> statFunctions, DataPath targetPath, DataSourceContext context)
      : this()
    {
      if (statFunctions == null)
        throw new ArgumentNullException("statFunctions");

      if (targetPath == null)
        throw new ArgumentNullException("targetPath");

      this.StatFunctions = statFunctions;
      this.TargetPath = targetPath;
      this.Context = context;
    }

    internal IEnumerable<Xceed.Wpf.Data.Stats.StatFunction> StatFunctions
    {
      get
      {
        return this.m_statFunctions;
      }

      private set
      {
        this.m_statFunctions = value;
      }
    }

    internal IEnumerable<object> GroupValues
    {
      get
      {
        // Keeps only the GroupDataItem entries of the path, in path order, and yields their Data.
        // The query is lazy and runs again on each enumeration.
        return this.TargetPath.Path.Where(dataItem => dataItem is GroupDataItem).Select(groupItem => groupItem.Data);
      }
    }

    internal DataPath TargetPath
    {
      get
      {
        return this.m_targetPath;
      }

      private set
      {
        this.m_targetPath = value;
      }
    }

    internal DataSourceContext Context
    {
      get
      {
        return this.m_context;
      }

      private set
      {
        this.m_context = value;
      }
    }

    public override bool Equals(object obj)
    {
      if (!(obj is StatParameters))
        return false;

      StatParameters lOther = (StatParameters)obj;
      // object.Equals handles a null on either side. The functions must match one by one, in the
      // same order.
      return object.Equals(this.TargetPath, lOther.TargetPath)
          && object.Equals(this.Context, lOther.Context)
          && this.StatFunctions.SequenceEqual(lOther.StatFunctions, StatFunctionComparerInstance);
    }

    public override int GetHashCode()
    {
      if (!this.m_hashCode.HasValue)
      {
        // Context is left out of the hash; values that are equal still hash equally, because
        // Equals also requires matching paths and functions. XOR makes the result
        // order-independent: path hash 12 with keys 5 then 3 gives 12^5=9, then 9^3=10.
        this.m_hashCode = this.TargetPath.GetHashCode();

        foreach (Xceed.Wpf.Data.Stats.StatFunction statFunction in this.StatFunctions)
        {
          int lSFHashCode = statFunction.GetEquivalenceKey();
          this.m_hashCode = this.m_hashCode ^ lSFHashCode;
        }
      }

      return this.m_hashCode.Value;
    }

    public static bool operator ==(StatParameters p1, StatParameters p2)
    {
      // Both operands are boxed and compared through the Equals override.
      return object.Equals(p1, p2);
    }

    public static bool operator !=(StatParameters p1, StatParameters p2)
    {
      return !object.Equals(p1, p2);
    }
  }

  internal class StatResults
  {
    public StatResults(IEnumerable<Xceed.Wpf.Data.Stats.StatResult> statResults)
    {
      this.Results = statResults;
    }
    public IEnumerable<Xceed.Wpf.Data.Stats.StatResult> Results { get; private set; }
  }
}
