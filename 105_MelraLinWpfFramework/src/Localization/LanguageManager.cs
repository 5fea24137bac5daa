using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;

namespace MelraLin.WpfFramework.Localization;

/// <summary>
///     Provides language switching functionality and exposes available languages for UI binding.
/// </summary>
public sealed class LanguageManager : INotifyPropertyChanged
{
    /// <summary>
    /// Lazy gives thread-safe, once-only construction on first use of Current.
    /// </summary>
    private static readonly Lazy<LanguageManager> LazyInstance = new(() => new LanguageManager());
    private LanguageItem _selectedLanguage;

    /// <summary>
    ///     Private constructor to prevent external instantiation.
    /// </summary>
    private LanguageManager()
    {
        // Initialize available languages
        Languages = new ObservableCollection<LanguageItem>(
            LocalizationService.Instance.AvailableCultures
                .Select(c => new LanguageItem(c)));

        // Set initial selected language
        var currentCulture = LocalizationService.Instance.CurrentCulture;
        // Names match case-insensitively; if the current culture is not listed the first language
        // is used, and an empty list throws here.
        _selectedLanguage =
            Languages.FirstOrDefault(l => l.Culture.Name.Equals(currentCulture.Name,
                StringComparison.OrdinalIgnoreCase)) ??
            Languages.First();

        // Subscribe to culture changes
        LocalizationService.Instance.CultureChanged += OnCultureChanged;
    }

    /// <summary>
    ///     Gets the singleton instance of the language manager.
    /// </summary>
    public static LanguageManager Current => LazyInstance.Value;

    /// <summary>
    ///     Gets the list of available languages.
    /// </summary>
    public ObservableCollection<LanguageItem> Languages { get; }

    /// <summary>
    ///     Gets or sets the selected language.
    /// </summary>
    public LanguageItem SelectedLanguage
    {
        get => _selectedLanguage;
        set
        {
            // Reference comparison; setting the same item again does nothing and does not re-apply
            // the culture.
            if (_selectedLanguage == value) return;

            _selectedLanguage = value;
            OnPropertyChanged();

            // Null is stored and raised but does not change the culture.
            if (value != null) LocalizationService.Instance.SetCulture(value.Culture);
        }
    }

    /// <summary>
    /// Follows culture changes made elsewhere without calling SetCulture again, which would loop
    /// back here.
    /// </summary>
    private void OnCultureChanged(object? sender, System.Globalization.CultureInfo newCulture)
    {
        var matchingLanguage = Languages.FirstOrDefault(l =>
            l.Culture.Name.Equals(newCulture.Name, StringComparison.OrdinalIgnoreCase));

        // A culture not in the list leaves the selection unchanged.
        if (matchingLanguage != null && matchingLanguage != _selectedLanguage)
        {
            _selectedLanguage = matchingLanguage;
            OnPropertyChanged(nameof(SelectedLanguage));
        }
    }

    #region INotifyPropertyChanged

    public event PropertyChangedEventHandler? PropertyChanged;

    private void OnPropertyChanged([CallerMemberName] string? propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    #endregion
}
