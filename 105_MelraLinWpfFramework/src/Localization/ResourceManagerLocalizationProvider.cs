using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Resources;
using System.Windows;
using WPFLocalizeExtension.Engine;
using WPFLocalizeExtension.Providers;
using Assembly = System.Reflection.Assembly;

/// <summary>
/// ResourceManager-based localization provider for WPF applications.
/// Implements localization directly from .resx files without requiring LocBaml compilation.
/// </summary>
namespace MelraLin.WpfFramework.Localization
{
    /// <inheritdoc/>
    public sealed class ResourceManagerLocalizationProvider : ILocalizationProvider
    {
        /// <summary>
        /// Created on first use, either from LocalizationService's static constructor or from
        /// EnsureProviderConfigured.
        /// </summary>
        private static readonly Lazy<ResourceManagerLocalizationProvider> LazyInstance = new(() => new ResourceManagerLocalizationProvider());
        
        /// <summary>
        /// Gets whether localized strings are replaced by a placeholder.
        /// </summary>
        public static bool IsDebugKeysEnabled { get; private set; } = false;

        /// <summary>
        /// Unlike ToggleDebugKeysMode, these only flip the flag and don't refresh bindings already
        /// shown.
        /// </summary>
        public static void EnableDebugKeys() => IsDebugKeysEnabled = true;
        public static void DisableDebugKeys() => IsDebugKeysEnabled = false;
        
        /// <summary>
        /// Toggles debug keys mode and forces WPFLocalizeExtension to refresh all localized bindings.
        /// </summary>
        public static void ToggleDebugKeysMode()
        {
            // Static and shared: LocalizationService.GetString reads this same flag.
            IsDebugKeysEnabled = !IsDebugKeysEnabled;
            
            // Force WPFLocalizeExtension to update all bindings
            // by temporarily changing the Culture, then back.
            var originalCulture = LocalizeDictionary.Instance.Culture;
            // Setting the same culture again raises no change, so an actual switch to another
            // value and back is needed for bindings to re-read.
            LocalizeDictionary.Instance.Culture = CultureInfo.InvariantCulture;
            // Both assignments raise Culture PropertyChanged, so CultureChanged fires twice here,
            // once with InvariantCulture.
            LocalizeDictionary.Instance.Culture = originalCulture;

            // After the culture change settles, explicitly raise our global CultureChanged event.
            // This ensures that programmatic bindings (like our LocalizedToolTip) are refreshed,
            // even if the XAML extension wasn't marked as 'Dirty'.
            LocalizationService.Instance.RaiseCultureChanged();
        }
        /// <summary>
        /// Provides the singleton instance of the ResourceManagerLocalizationProvider.
        /// </summary>
        public static ResourceManagerLocalizationProvider Instance => LazyInstance.Value;
        
        /// <inheritdoc/>
        public event ProviderChangedEventHandler? ProviderChanged;

        /// <inheritdoc/>
        public event ProviderErrorEventHandler? ProviderError;

        /// <inheritdoc/>
        public event ValueChangedEventHandler? ValueChanged;

        /// <summary>
        /// Points at the same resource base name and assembly as LocalizationService's cached
        /// manager.
        /// </summary>
        private readonly ResourceManager _resourceManager;
        /// <summary>
        /// Must list the same cultures as LocalizationService; each list is kept on its own.
        /// </summary>
        private readonly ObservableCollection<CultureInfo> _availableCultures;

        /// <summary>
        /// Initializes a new instance of the ResourceManagerLocalizationProvider class.
        /// </summary>
        private ResourceManagerLocalizationProvider()
        {
            // Initialize ResourceManager pointing to our actual resources
            var assembly = Assembly.Load("MelraLin.WpfFramework");
            // Assembly.Load throws at first use of Instance if the assembly cannot be found.
            _resourceManager = new ResourceManager("MelraLin.WpfFramework.Resources.Strings.Strings", assembly);

            // Define available cultures
            _availableCultures = new ObservableCollection<CultureInfo>
            {
                new CultureInfo("en"),
                new CultureInfo("es"),
                new CultureInfo("zh-Hans"),
                new CultureInfo("hi"),
                new CultureInfo("pt"),
                new CultureInfo("fr"),
                new CultureInfo("de"),
                new CultureInfo("ja"),
                new CultureInfo("ko"),
                new CultureInfo("it"),
                new CultureInfo("ru"),
                new CultureInfo("ar"),
                new CultureInfo("zh-Hant"),
                new CultureInfo("th"),
                new CultureInfo("sv"), // Swedish
                new CultureInfo("nb"), // Norwegian Bokmål
                new CultureInfo("da"), // Danish
                new CultureInfo("is"), // Icelandic
                new CultureInfo("id"), // Indonesian
                new CultureInfo("vi"), // Vietnamese
                new CultureInfo("nl"), // Dutch
                new CultureInfo("tr"), // Turkish
                new CultureInfo("pl"), // Polish
                new CultureInfo("fi"), // Finnish
                new CultureInfo("uk"), // Ukrainian
                new CultureInfo("ro"), // Romanian
                new CultureInfo("el"), // Greek
                new CultureInfo("cs"), // Czech
                new CultureInfo("hu"), // Hungarian
                new CultureInfo("bg"), // Bulgarian
                new CultureInfo("hr"), // Croatian
                new CultureInfo("sr"), // Serbian
                new CultureInfo("sk"), // Slovak
                new CultureInfo("lt"), // Lithuanian
                new CultureInfo("lv"), // Latvian
                new CultureInfo("et")  // Estonian
            };

        }
        
        /// <summary>
        /// Available cultures supported by this application.
        /// </summary>
        public ObservableCollection<CultureInfo> AvailableCultures => _availableCultures;

        /// <inheritdoc/>
        public FullyQualifiedResourceKeyBase GetFullyQualifiedResourceKey(string key, DependencyObject target)
        {
            // Any assembly or dictionary prefix in the key is dropped; the result always points at
            // this assembly's Strings resources.
            var resourceKey = ParseKey(key);
            return new FQAssemblyDictionaryKey(resourceKey, 
                "MelraLin.WpfFramework",
                "Resources.Strings.Strings");
        }

        /// <inheritdoc/>
        public object? GetLocalizedObject(string? key, DependencyObject target, CultureInfo culture)
        {
            // Null, empty or whitespace keys return null with no ProviderError.
            if (string.IsNullOrWhiteSpace(key))
                return null;

            // Exceptions from key parsing or the lookup are reported through ProviderError and
            // become null, so a bad key never stops binding.
            try
            {
                var resourceKey = ParseKey(key);
                // The ResourceManager falls back through parent cultures to the neutral resources;
                // null means the key is absent everywhere.
                var value = _resourceManager.GetString(resourceKey, culture);
                
                // Missing keys are checked before debug keys mode, so an unknown key stays visible
                // as an error even in that mode.
                if (value == null)
                {
                    OnProviderError(target, resourceKey, "Key not found in resources");
                    return null;
                }

                // The real value is looked up first, so only existing keys are masked with the
                // placeholder.
                if (IsDebugKeysEnabled)
                {
                    return "•••";
                }
                
                return value;
            }
            catch (Exception ex)
            {
                // Reports the full unparsed key, while the not-found case reports the parsed one.
                OnProviderError(target, key, ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Parses the full key string and extracts the actual resource key.
        /// Supports colon-separated assembly references and simple keys.
        /// </summary>
        /// <param name="fullKey">The full key string to parse.</param>
        /// <returns>The extracted resource key.</returns>
        private static string ParseKey(string fullKey)
        {
            // Whitespace input is returned unchanged.
            if (string.IsNullOrWhiteSpace(fullKey))
                return fullKey;

            // "A:B:C" gives C, "WpfFramework:Key" gives Key, and any longer chain gives the last
            // part; a key that itself contains ':' is truncated.
            var components = fullKey.Split(':');
            
            // All cases return the last component.
            return components.Length switch
            {
                1 => components[0], // Simple ResourceKey - no assembly specified
                2 => components[1], // Old syntax with WpfFramework: prefix
                3 => components[2], // Assembly.Namespace.ClassName:ResourceKey format
                _ => components[^1]  // Fallback to last component
            };
        }

        /// <summary>
        /// Invokes the ProviderError event.
        /// </summary>
        /// <param name="target">The dependency object that triggered the error.</param>
        /// <param name="key">The key that caused the error.</param>
        /// <param name="message">The error message.</param>
        private void OnProviderError(DependencyObject target, string key, string message)
        {
            // Raised from inside GetLocalizedObject, so subscribers run during binding.
            ProviderError?.Invoke(this, new ProviderErrorEventArgs(target, key, message));
        }

        /// <summary>
        /// Invokes the ProviderChanged event.
        /// </summary>
        /// <param name="target">The dependency object affected by the change.</param>
        public void OnProviderChanged(DependencyObject target)
        {
            // Public so callers can tell WPFLocalizeExtension to re-read values for a given
            // target.
            ProviderChanged?.Invoke(this, new ProviderChangedEventArgs(target));
        }
    }
}
