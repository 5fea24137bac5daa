using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Resources;
using WPFLocalizeExtension.Engine;
using Assembly = System.Reflection.Assembly;

namespace MelraLin.WpfFramework.Localization
{
    /// <summary>
    /// COMPLETE localization service implementation.
    /// Handles all culture switching, string retrieval, formatting, and UI updates.
    /// Configures ResourceManagerLocalizationProvider as the WPF localization provider.
    /// </summary>
    public sealed class LocalizationService : TelnoRen.Model.Interfaces.Platform.ILocalizationService
    {
        /// <summary>
        /// Provides the singleton instance of the LocalizationService.
        /// </summary>
        public static LocalizationService Instance => LazyInstance.Value;
        /// <summary>
        /// The factory runs at most once; the static constructor below has already set the provider
        /// and the cached ResourceManager by then.
        /// </summary>
        private static readonly Lazy<LocalizationService> LazyInstance = new(() => 
        {
            return new LocalizationService();
        });
        
        /// <summary>
        /// Assigned once in the static constructor and shared by every GetString call, so lookups
        /// don't build a new ResourceManager each time.
        /// </summary>
        private static readonly ResourceManager CachedResourceManager;

        /// <summary>
        /// Initializes the shared resources of the LocalizationService class.
        /// Configures WPFLocalizeExtension to use ResourceManagerLocalizationProvider.
        /// </summary>
        static LocalizationService()
        {
            // Create cached ResourceManager for immediate string lookup
            CachedResourceManager = new ResourceManager("MelraLin.WpfFramework.Resources.Strings.Strings", Assembly.Load("MelraLin.WpfFramework"));

            // Only set the thread culture property. 
            // This prevents LD from constantly changing the default Culture property for debugging.
            LocalizeDictionary.Instance.SetCurrentThreadCulture = false;
            // Set here so bindings resolve through this provider even before Initialize is called;
            // EnsureProviderConfigured sets the same value again later.
            LocalizeDictionary.Instance.DefaultProvider = ResourceManagerLocalizationProvider.Instance;
        }

        /// <summary>
        /// Initializes a new instance of the LocalizationService class.
        /// </summary>
        private LocalizationService()
        {
            // Captured before Initialize changes LocalizeDictionary.Culture, so it records the UI
            // culture the process started with on the thread that first touched Instance.
            OriginalSystemCulture = System.Threading.Thread.CurrentThread.CurrentUICulture;

            // This list must match ResourceManagerLocalizationProvider's list;
            // DetermineInitialCulture relies on "en" being present, because its final First()
            // throws otherwise.
            _availableCultures = new List<CultureInfo>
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

            // Subscribe to LocalizeDictionary's culture change notifications
            LocalizeDictionary.Instance.PropertyChanged += (_, args) =>
            {
                // Other property changes on LocalizeDictionary are ignored; only a Culture change
                // raises CultureChanged, passing the culture that is now active.
                if (args.PropertyName == nameof(LocalizeDictionary.Culture))
                {
                    // Raise our event when WPFLocalizeExtension's culture changes
                    CultureChanged?.Invoke(this, LocalizeDictionary.Instance.Culture);
                }
            };
        }
        
        /// <inheritdoc/>
        public System.Globalization.CultureInfo? CurrentCulture => LocalizeDictionary.Instance.Culture;
        
        /// <inheritdoc/>
        public System.Globalization.CultureInfo OriginalSystemCulture { get; }
        
        /// <inheritdoc/>
        public System.IFormatProvider? CurrentFormatProvider => CultureInfo.CurrentCulture;
        
        /// <inheritdoc/>
        public System.Globalization.DateTimeFormatInfo? CurrentDateTimeFormat => CultureInfo.CurrentCulture.DateTimeFormat;
        
        /// <inheritdoc/>
        public System.Globalization.NumberFormatInfo? CurrentNumberFormat => CultureInfo.CurrentCulture.NumberFormat;
        
        /// <inheritdoc/>
        public IReadOnlyList<CultureInfo> AvailableCultures => _availableCultures.AsReadOnly();
        
        /// <inheritdoc/>
        public event System.EventHandler<System.Globalization.CultureInfo>? CultureChanged;
        
        /// <summary>
        /// Raises the CultureChanged event to notify all subscribers that culture has changed.
        /// </summary>
        public void RaiseCultureChanged()
        {
            // Can pass null when LocalizeDictionary has no culture, so handlers must accept a null
            // argument.
            CultureChanged?.Invoke(this, CurrentCulture);
        }
        private readonly List<CultureInfo> _availableCultures;
        
        /// <inheritdoc/>
        public void SetCulture(CultureInfo culture)
        {
            // Only LocalizeDictionary's culture changes here; CultureChanged fires through the
            // PropertyChanged subscription in the constructor, not from this method.
            LocalizeDictionary.Instance.Culture = culture ?? throw new ArgumentNullException(nameof(culture));
        }
        
        /// <inheritdoc/>
        public void SetCulture(string cultureName)
        {
            // Whitespace names are rejected here; an unknown but well-formed name still passes and
            // is not checked against AvailableCultures.
            if (string.IsNullOrWhiteSpace(cultureName))
                throw new ArgumentException("Culture name cannot be null or empty.", nameof(cultureName));
                
            // The CultureInfo constructor throws CultureNotFoundException for names the platform
            // doesn't recognise.
            SetCulture(new CultureInfo(cultureName));
        }
        
        /// <inheritdoc/>
        public string GetString(string key)
        {
            // A missing key returns the key itself, so untranslated text shows up as the raw key
            // in the UI.
            return GetString(key, key);
        }

        /// <inheritdoc/>
        public string GetString(string key, string defaultValue)
        {
            // Null, empty or whitespace keys skip every lookup and return defaultValue unchanged,
            // even when debug keys mode is on.
            if (string.IsNullOrWhiteSpace(key))
                return defaultValue;
            
            // In debug keys mode, return a placeholder instead of the localized text
            if (ResourceManagerLocalizationProvider.IsDebugKeysEnabled)
            {
                // Uses the same placeholder as the provider, so code-side strings and XAML
                // bindings mask text the same way.
                return "•••";
            }
            
            // Any exception from the direct lookup, for example a missing resource set, is
            // swallowed so the WPFLocalizeExtension route below still gets a chance.
            try
            {
                // First try direct ResourceManager lookup
                var directValue = CachedResourceManager.GetString(key, LocalizeDictionary.Instance.Culture);
                // An empty resource value counts as missing and falls through to the second
                // lookup.
                if (!string.IsNullOrEmpty(directValue))
                    return directValue;
            }
            catch
            {
                // Continue to other lookup methods
            }
            
            // Fallback: try original approach through WPFLocalizeExtension
            return LocalizeDictionary.Instance.GetLocalizedObject(
                "MelraLin.WpfFramework", 
                "Strings", 
                key, 
                LocalizeDictionary.Instance.Culture) as string 
                ?? defaultValue;
        }
        
        /// <inheritdoc/>
        public string GetFormattedString(string key, params object[] args)
        {
            // The key doubles as the format string when no translation exists, so the args are
            // formatted into the key text.
            return GetFormattedStringOrDefault(key, key, args);
        }
        
        /// <inheritdoc/>
        public string GetFormattedStringOrDefault(string key, string defaultValue, params object[] args)
        {
            // The format comes from the current LocalizeDictionary culture, while string.Format
            // below uses the thread culture for numbers and dates in args.
            var localizedFormat = GetString(key, defaultValue);
            
            // A translated format with bad braces or a placeholder index beyond args is returned
            // unformatted instead of throwing.
            try
            {
                // With null or empty args the string is returned as is, so literal braces in a
                // translation need no escaping in that case.
                return args?.Length > 0 ? string.Format(localizedFormat, args) : localizedFormat;
            }
            catch (FormatException)
            {
                // Return unformatted string if format fails
                return localizedFormat;
            }
        }
        
        /// <inheritdoc/>
        public string FormatDate(DateTime date)
        {
            // "d" is the short date pattern of CultureInfo.CurrentCulture, not of
            // LocalizeDictionary.Culture; those can differ because SetCurrentThreadCulture is
            // false.
            return date.ToString("d", CultureInfo.CurrentCulture);
        }
        
        /// <inheritdoc/>
        public string FormatDate(DateTime date, string format)
        {
            return date.ToString(format, CultureInfo.CurrentCulture);
        }
        
        /// <inheritdoc/>
        public string FormatTime(DateTime time)
        {
            // "t" is the short time pattern of the thread culture.
            return time.ToString("t", CultureInfo.CurrentCulture);
        }
        
        /// <inheritdoc/>
        public string FormatTime(DateTime time, string format)
        {
            return time.ToString(format, CultureInfo.CurrentCulture);
        }
        
        /// <inheritdoc/>
        public string FormatDateTime(DateTime dateTime)
        {
            // "g" gives short date plus short time, for example 3/4/2024 1:05 PM in en-US.
            return dateTime.ToString("g", CultureInfo.CurrentCulture);
        }
        
        /// <inheritdoc/>
        public string FormatDateTime(DateTime dateTime, string format)
        {
            return dateTime.ToString(format, CultureInfo.CurrentCulture);
        }
        
        /// <inheritdoc/>
        public string FormatNumber(double value)
        {
            // "N" uses the culture's default decimal digits, 2 in en-US: 1234.5 becomes 1,234.50.
            return value.ToString("N", CultureInfo.CurrentCulture);
        }
        
        /// <inheritdoc/>
        public string FormatNumber(double value, int decimalPlaces)
        {
            // A negative decimalPlaces builds a format such as "N-1", which ToString rejects with
            // a FormatException.
            return value.ToString($"N{decimalPlaces}", CultureInfo.CurrentCulture);
        }
        
        /// <inheritdoc/>
        public string FormatNumber(double value, string format)
        {
            return value.ToString(format, CultureInfo.CurrentCulture);
        }
        
        /// <inheritdoc/>
        public string FormatCurrency(decimal value)
        {
            // The symbol and its position come from the thread culture, not from the selected
            // display language.
            return value.ToString("C", CultureInfo.CurrentCulture);
        }
        
        /// <inheritdoc/>
        public string FormatCurrency(decimal value, string currencySymbol)
        {
            // The culture's NumberFormatInfo may be read-only, so a clone is changed to keep the
            // shared culture untouched.
            var format = (NumberFormatInfo)CultureInfo.CurrentCulture.NumberFormat.Clone();
            format.CurrencySymbol = currencySymbol;
            // Only the symbol changes; its placement and the separators stay the culture's own,
            // for example 5 with "€" in en-US gives €5.00.
            return value.ToString("C", format);
        }
        
        /// <inheritdoc/>
        public string FormatPercent(double value)
        {
            // "P" multiplies by 100: 0.256 gives 25.60 % in en-US.
            return value.ToString("P", CultureInfo.CurrentCulture);
        }
        
        /// <inheritdoc/>
        public string FormatPercent(double value, int decimalPlaces)
        {
            // A negative decimalPlaces makes the format invalid and ToString throws.
            return value.ToString($"P{decimalPlaces}", CultureInfo.CurrentCulture);
        }
        
        /// <summary>
        /// Initializes the LocalizationService with default configurations and no saved language preference.
        /// </summary>
        public static void Initialize()
        {
            // Passing null skips the saved-preference step, so the system UI culture or English
            // decides.
            Initialize(null);
        }

        /// <summary>
        /// Initializes the LocalizationService with default configurations.
        /// Automatically configures ResourceManagerLocalizationProvider as the WPF localization provider
        /// and sets the initial culture based on system settings, defaulting to English.
        /// </summary>
        public static void Initialize(string? savedLanguageCode)
        {
            // Configure ResourceManagerLocalizationProvider as the default WPF localization provider
            ConfigureDefaultProvider();
            
            // Set the initial culture - saved preference takes precedence over system culture
            SetInitialCulture(savedLanguageCode);
        }

        /// <summary>
        /// Ensures that WPFLocalizeExtension is using ResourceManagerLocalizationProvider.
        /// This should be called by any components that might interfere with the provider setting.
        /// </summary>
        public static void EnsureProviderConfigured()
        {
            // Idempotent; safe to call again after other code has replaced DefaultProvider.
            LocalizeDictionary.Instance.DefaultProvider = ResourceManagerLocalizationProvider.Instance;
        }

        /// <summary>
        /// Configures WPFLocalizeExtension to use ResourceManagerLocalizationProvider.
        /// </summary>
        private static void ConfigureDefaultProvider()
        {
            // Ensure ResourceManagerLocalizationProvider is configured
            EnsureProviderConfigured();
        }
        
        /// <summary>
        /// Sets the initial display language for the application.
        /// Checks for saved preference first, then system culture if supported, otherwise defaults to English.
        /// </summary>
        private static void SetInitialCulture(string? savedLanguageCode)
        {
            // Touching Instance here creates the singleton if it doesn't exist yet, which captures
            // OriginalSystemCulture at that moment.
            var initialCulture = DetermineInitialCulture(savedLanguageCode);
            // Setting Culture raises CultureChanged through the Instance's subscription.
            LocalizeDictionary.Instance.Culture = initialCulture;
        }
        
        /// <summary>
        /// Determines the initial display language based on saved preference, system culture, and availability.
        /// </summary>
        private static CultureInfo DetermineInitialCulture(string? savedLanguageCode)
        {
            // The read-only list wraps the same instances, so a returned culture is one of the
            // listed objects rather than a new one.
            var availableCultures = Instance.AvailableCultures;
            
            // Priority 1: Use saved language preference if available and valid
            if (!string.IsNullOrEmpty(savedLanguageCode))
            {
                // Matching is by exact culture name, ignoring case: "ZH-HANS" matches but "zh-CN"
                // or "pt-BR" does not.
                var savedCulture = availableCultures.FirstOrDefault(c => 
                    c.Name.Equals(savedLanguageCode, StringComparison.OrdinalIgnoreCase));
                // An unknown saved code is ignored and the system culture is tried next.
                if (savedCulture != null)
                    return savedCulture;
            }
            
            // Priority 2: Use system culture if we have a matching localization
            var systemCulture = System.Threading.Thread.CurrentThread.CurrentUICulture;
            // Uses the current thread UI culture at Initialize time, which need not equal
            // OriginalSystemCulture if something changed it in between.
            var matchingCulture = FindMatchingCulture(systemCulture, availableCultures);
            // Null means no listed language fits, leading to the English fallback.
            if (matchingCulture != null)
                return matchingCulture;
            
            // Priority 3: Default to English
            return availableCultures.First(c => c.Name.Equals("en", StringComparison.OrdinalIgnoreCase));
        }
        
        /// <summary>
        /// Finds a matching culture from available cultures, using progressive fallback strategy.
        /// Checks for exact match first, then the parent culture chain, then falls back to
        /// language-only matches.
        /// </summary>
        private static CultureInfo? FindMatchingCulture(CultureInfo systemCulture, IReadOnlyList<CultureInfo> availableCultures)
        {
            // Strategy 1: Exact match
            var exactMatch = availableCultures.FirstOrDefault(c => 
                c.Name.Equals(systemCulture.Name, StringComparison.OrdinalIgnoreCase));
            // Exact names only hit for neutral system cultures such as "de", since the list has no
            // region-specific entries.
            if (exactMatch != null)
                return exactMatch;

            // Strategy 2: Parent chain match (e.g., "zh-TW" system -> "zh-Hant" app)
            for (var parent = systemCulture.Parent; !string.IsNullOrEmpty(parent.Name); parent = parent.Parent)
            {
                var parentMatch = availableCultures.FirstOrDefault(c =>
                    c.Name.Equals(parent.Name, StringComparison.OrdinalIgnoreCase));
                if (parentMatch != null)
                    return parentMatch;
            }

            // Strategy 3: Language-only match (e.g., "zh-CN" system -> "zh" app)
            var twoLetterCode = systemCulture.TwoLetterISOLanguageName;
            // The first listed culture with the same two-letter code wins.
            var languageMatch = availableCultures.FirstOrDefault(c => 
                c.TwoLetterISOLanguageName.Equals(twoLetterCode, StringComparison.OrdinalIgnoreCase));
            // For example de-AT matches "de" and pt-BR matches "pt".
            if (languageMatch != null)
                return languageMatch;

            // No match found - return null to trigger English fallback
            return null;
        }
    }
}
