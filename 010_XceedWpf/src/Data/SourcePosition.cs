/*
 * Base type for positions in a data source. The two shared sentinels, BeforeFirst and AfterLast,
 * are recognized by their overridden flags. Other positions return false for both flags unless a
 * subclass overrides them, so IsOutOfBound is true only for positions that claim one of these
 * flags.
 */
namespace Xceed.Wpf.Data
{
  internal abstract class SourcePosition
  {
    internal static readonly SourcePosition BeforeFirst = new BeforeFirstPosition();
    internal static readonly SourcePosition AfterLast = new AfterLastPosition();

    internal SourcePosition()
    {
    }

    public bool IsOutOfBound
    {
      get
      {
        return this.IsBeforeFirst || this.IsAfterLast;
      }
    }

    public virtual bool IsBeforeFirst
    {
      get
      {
        return false;
      }
    }

    public virtual bool IsAfterLast
    {
      get
      {
        return false;
      }
    }

    private class BeforeFirstPosition : SourcePosition
    {
      public override bool IsBeforeFirst
      {
        get
        {
          return true;
        }
      }
    }

    private class AfterLastPosition : SourcePosition
    {
      public override bool IsAfterLast
      {
        get
        {
          return true;
        }
      }
    }
  }
}
