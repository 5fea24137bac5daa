/*
 * Swaps the active theme resources inside the ResourceDictionary given to the constructor.
 * SetThemeAsync assigns Theme on this object's dispatcher thread, which raises OnThemeChanged.
 * That handler ignores null and otherwise calls ApplyTheme, which removes every merged
 * ThemeResourceDictionary and then adds a new one loaded from the theme's Source. Themes only
 * holds a list of definitions and plays no part in switching.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using MelraLin.WpfFramework;
using MelraLin.WpfFramework.Helpers;

namespace MotionCatalyst.Present.Theming;

public sealed class ThemeLoader : DependencyObject
{
  public static readonly DependencyProperty ThemeProperty =
    For<ThemeLoader>.RegisterAttached(
      v => v.Theme,
      default(ThemeDefinition),
      OnThemeChanged);

  public static readonly DependencyProperty ThemesProperty =
    For<ThemeLoader>.Register(
      v => v.Themes,
      new Collection<ThemeDefinition>());

  private readonly ResourceDictionary _dictionary;

  public ThemeLoader(ResourceDictionary dictionary)
  {
    _dictionary = dictionary ?? throw new ArgumentNullException(nameof(dictionary));
  }

  public ThemeDefinition Theme
  {
    get => (ThemeDefinition?) GetValue(ThemeProperty);
    private set => SetValue(ThemeProperty, value);
  }

  public async Task SetThemeAsync(ThemeDefinition theme)
  {
    await Dispatcher.InvokeAsync(() => { Theme = theme; });
  }

  public Collection<ThemeDefinition> Themes
  {
    get => (Collection<ThemeDefinition>) GetValue(ThemesProperty);
    set => SetValue(ThemesProperty, value);
  }

  private void ApplyTheme(ThemeDefinition theme)
  {
    // ToList takes a snapshot of the matches first, because removing entries from
    // MergedDictionaries while enumerating it directly would invalidate the enumeration.
    foreach(var dict in _dictionary.MergedDictionaries.OfType<ThemeResourceDictionary>().ToList())
    {
      _dictionary.MergedDictionaries.Remove(dict);
    }

    _dictionary.MergedDictionaries.Add(new ThemeResourceDictionary { Source = theme.Source });
  }

  static void OnThemeChanged(ThemeLoader d, DependencyPropertyChangedEventArgs<ThemeDefinition> e)
  {
    if(e.NewValue is null)
    {
      return;
    }
    d?.ApplyTheme(e.NewValue);
  }
}
