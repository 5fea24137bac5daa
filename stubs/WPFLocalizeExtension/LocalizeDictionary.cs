// Stand-in for WPFLocalizeExtension: the dictionary holds the current culture and the default provider and looks keys up through it.
using System.ComponentModel;
using System.Globalization;
using System.Threading;
using WPFLocalizeExtension.Providers;

namespace WPFLocalizeExtension.Engine
{
    public sealed class LocalizeDictionary : INotifyPropertyChanged
    {
        private static readonly LocalizeDictionary _instance = new LocalizeDictionary();
        private CultureInfo _culture = CultureInfo.CurrentUICulture;
        private ILocalizationProvider _defaultProvider;

        public static LocalizeDictionary Instance => _instance;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>When true, setting Culture also sets the current thread's culture and UI culture.</summary>
        public bool SetCurrentThreadCulture { get; set; } = true;

        public CultureInfo Culture
        {
            get => _culture;
            set
            {
                if (value == null || Equals(value, _culture))
                    return;
                _culture = value;
                if (SetCurrentThreadCulture)
                {
                    Thread.CurrentThread.CurrentCulture = value;
                    Thread.CurrentThread.CurrentUICulture = value;
                }
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Culture)));
            }
        }

        public ILocalizationProvider DefaultProvider
        {
            get => _defaultProvider;
            set
            {
                if (ReferenceEquals(value, _defaultProvider))
                    return;
                _defaultProvider = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(DefaultProvider)));
            }
        }

        /// <summary>Looks the key up through the default provider; the assembly and dictionary are prefixed as "assembly:dictionary:key".</summary>
        public object GetLocalizedObject(string source, string dictionary, string key, CultureInfo culture)
        {
            var provider = DefaultProvider;
            if (provider == null)
                return null;
            return provider.GetLocalizedObject($"{source}:{dictionary}:{key}", null, culture);
        }
    }
}
