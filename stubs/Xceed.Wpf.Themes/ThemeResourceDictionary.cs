// Stand-in for Xceed.Wpf.Themes (commercial WPF theme library): the base of the theme dictionaries.
using System.ComponentModel;
using System.Windows;

namespace Xceed.Wpf.Themes
{
  public enum StyleUsageMode
  {
    Implicit,
    Explicit
  }

  public abstract class ThemeResourceDictionary : ResourceDictionary, ISupportInitialize
  {
    private StyleUsageMode m_styleUsageMode;
    private int m_initCount;

    protected ThemeResourceDictionary()
    {
    }

    public virtual string LicenseKey { get; set; }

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

          if( m_initCount == 0 )
            this.UpdateResources();
        }
      }
    }

    protected abstract void UpdateResources();

    void ISupportInitialize.BeginInit()
    {
      base.BeginInit();
      m_initCount++;
    }

    void ISupportInitialize.EndInit()
    {
      base.EndInit();
      m_initCount--;

      if( m_initCount == 0 )
        this.UpdateResources();
    }
  }
}
