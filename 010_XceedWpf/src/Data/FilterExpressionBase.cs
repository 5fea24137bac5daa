/*
 * Abstract root of every filter expression tree: subclasses supply cloning and visitor dispatch,
 * and freezing is one-way. Freeze runs the subclass hook once and then sets the flag that child
 * collections read to reject edits. The == and != operators go through object.Equals, so subclass
 * Equals overrides decide them and two nulls compare equal. The debugger text comes from a
 * formatter visitor run over the whole tree.
 */
using System;
using System.Diagnostics;

namespace Xceed.Wpf.Data
{
  [DebuggerDisplay( "FilterBy = {DebuggerDisplayString}" )]
  public abstract class FilterExpressionBase
  {
    internal abstract FilterExpressionBase Clone();
    internal abstract void Accept( FilterExpressionVisitor visitor );

    internal FilterExpressionBase()
    {
    }

    #region IsFrozen PROPERTY

    private bool m_isFrozen;
    internal bool IsFrozen
    {
      get
      {
        return m_isFrozen;
      }
    }

    #endregion

    #region DebuggerDisplayString READ-ONLY PROPERTY

    internal string DebuggerDisplayString
    {
      get
      {
        var visitor = new DebuggerDisplayFilterExpressionFormatter( this );

        return visitor.ToString();
      }
    }

    #endregion

    #region Operator Methods

    [DebuggerStepThrough]
    public static bool operator ==( FilterExpressionBase left, FilterExpressionBase right )
    {
      return object.Equals( left, right );
    }

    [DebuggerStepThrough]
    public static bool operator !=( FilterExpressionBase left, FilterExpressionBase right )
    {
      return !object.Equals( left, right );
    }

    #endregion

    #region Public Methods

    public override int GetHashCode()
    {
      return base.GetHashCode();
    }

    public override bool Equals( object obj )
    {
      return base.Equals( obj );
    }

    #endregion

    #region Freeze Methods

    internal void Freeze()
    {
      // Returning early keeps FreezeOverride from running twice; the flag is set only after the
      // hook, so a hook that throws leaves the expression unfrozen.
      if( m_isFrozen )
        return;

      FreezeOverride();

      m_isFrozen = true;
    }

    internal virtual void FreezeOverride()
    {
    }

    #endregion
  }
}
