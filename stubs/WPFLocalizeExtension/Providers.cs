// Stand-in for WPFLocalizeExtension: the provider contract, its keys and its event arguments.
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Windows;

namespace WPFLocalizeExtension.Providers
{
    public interface ILocalizationProvider
    {
        FullyQualifiedResourceKeyBase GetFullyQualifiedResourceKey(string key, DependencyObject target);
        object GetLocalizedObject(string key, DependencyObject target, CultureInfo culture);
        ObservableCollection<CultureInfo> AvailableCultures { get; }
        event ProviderChangedEventHandler ProviderChanged;
        event ProviderErrorEventHandler ProviderError;
        event ValueChangedEventHandler ValueChanged;
    }

    public abstract class FullyQualifiedResourceKeyBase
    {
    }

    /// <summary>A key with the assembly and dictionary it is found in.</summary>
    public class FQAssemblyDictionaryKey : FullyQualifiedResourceKeyBase
    {
        public FQAssemblyDictionaryKey(string key, string assembly = null, string dictionary = null)
        {
            Key = key;
            Assembly = assembly;
            Dictionary = dictionary;
        }

        public string Key { get; }
        public string Assembly { get; }
        public string Dictionary { get; }

        public override string ToString()
        {
            return string.Join(":", new[] { Assembly, Dictionary, Key }.Where(s => !string.IsNullOrEmpty(s)));
        }
    }

    public delegate void ProviderChangedEventHandler(object sender, ProviderChangedEventArgs args);
    public delegate void ProviderErrorEventHandler(object sender, ProviderErrorEventArgs args);
    public delegate void ValueChangedEventHandler(object sender, ValueChangedEventArgs args);

    public class ProviderChangedEventArgs : EventArgs
    {
        public ProviderChangedEventArgs(DependencyObject obj) => Object = obj;
        public DependencyObject Object { get; }
    }

    public class ProviderErrorEventArgs : EventArgs
    {
        public ProviderErrorEventArgs(DependencyObject obj, string key, string message)
        {
            Object = obj;
            Key = key;
            Message = message;
        }

        public DependencyObject Object { get; }
        public string Key { get; }
        public string Message { get; }
    }

    public class ValueChangedEventArgs : EventArgs
    {
        public ValueChangedEventArgs(string key, object value, object tag)
        {
            Key = key;
            Value = value;
            Tag = tag;
        }

        public string Key { get; }
        public object Value { get; }
        public object Tag { get; }
    }
}
