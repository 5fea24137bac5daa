/*
 * Holds one pre-processing verdict: either an expression with Target set to TargetSome, or one of
 * two shared instances without an expression, meaning every item or no item matches.
 */
namespace Xceed.Wpf.Data
{
  public sealed class FilterExpressionPreProcessorResult
  {
    /// <summary>
    /// A null expression still yields TargetSome.
    /// </summary>
    internal FilterExpressionPreProcessorResult( FilterExpressionBase expression )
    {
      this.Expression = expression;
      this.Target = PreProcessResult.TargetSome;
    }

    private FilterExpressionPreProcessorResult( PreProcessResult result )
    {
      this.Target = result;
    }

    internal static readonly FilterExpressionPreProcessorResult TargetAll = new FilterExpressionPreProcessorResult( PreProcessResult.TargetAll );
    internal static readonly FilterExpressionPreProcessorResult TargetNone = new FilterExpressionPreProcessorResult( PreProcessResult.TargetNone );

    public FilterExpressionBase Expression
    {
      get;
      private set;
    }

    public PreProcessResult Target
    {
      get;
      private set;
    }
  }
}
