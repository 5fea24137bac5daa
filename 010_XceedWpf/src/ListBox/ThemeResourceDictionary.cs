/*
 * A resource dictionary whose contents depend on StyleUsageMode. Subclasses rebuild them in
 * UpdateResources. Calls are held back while initialization is open, so XAML that sets the mode
 * during loading triggers a single rebuild at the final EndInit.
 */
using System.Windows;
using System.ComponentModel;


namespace Xceed.Wpf.ListBox
{
  /// <summary>
  /// Makes it possible to use conditionnal StaticResourceExtension in XAML.
  /// </summary>
  public abstract class ThemeResourceDictionary : ResourceDictionary, ISupportInitialize
  {
    protected ThemeResourceDictionary()
    {
    }

    protected abstract void UpdateResources();

    #region StyleUsageMode Property

    public StyleUsageMode StyleUsageMode
    {
      get
      {
        return m_styleUsageMode;
      }
      set
      {
        if( value != m_styleUsageMode )
        {
          m_styleUsageMode = value;

          // Inside a BeginInit/EndInit pair the rebuild is left to EndInit.
          if( m_initCount == 0 )
          {
            this.UpdateResources();            
          }
        }
      }
    }

    private StyleUsageMode m_styleUsageMode;

    #endregion

    #region ISupportInitialize Members

    void ISupportInitialize.BeginInit()
    {
      base.BeginInit();
      // A counter rather than a flag, so nested BeginInit/EndInit pairs rebuild only when the
      // outermost pair closes.
      m_initCount++;
    }

    void ISupportInitialize.EndInit()
    {
      base.EndInit();
      m_initCount--;

      if( m_initCount == 0 )
      {
        this.UpdateResources();
      }
    }

    private int m_initCount;

    #endregion
  }
}
