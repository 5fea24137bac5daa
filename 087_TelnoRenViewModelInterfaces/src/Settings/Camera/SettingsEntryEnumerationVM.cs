using System.Reflection;
using System.Collections.ObjectModel;

namespace TelnoRen.ViewModel.Interfaces.Settings.Camera;

/// <summary>
/// A view model for a base enumeration-based camera setting.
/// </summary>
public class SettingsEntryEnumerationVM : SettingsEntryListValueVM<string>
{
    /// <summary>
    /// The entry type
    /// </summary>
    public override SettingsEntryType EntryType => SettingsEntryType.List;
}

/// <summary>
/// A view model for an enumerated camera setting.
/// </summary>
public sealed class SettingsEntryEnumerationVM<S> : SettingsEntryEnumerationVM
{
    /// <summary>
    /// The entry type
    /// </summary>
    public override SettingsEntryType EntryType => SettingsEntryType.List;

    /// <summary>
    /// The setting
    /// </summary>
    public S Setting { get; }

    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="settingChangedHandler">The camera setting changed handler.</param>
    /// <param name="setting">The enumeration setting.</param>
    public SettingsEntryEnumerationVM(IHandleValueChangedHandler<string, S> settingChangedHandler, S setting)
    {
        Setting = setting;
        // The handler is attached before any value is seeded below, and seeding writes the field
        // directly, so construction never calls the handler.
        ValueChanged += (value, updating) =>
        {
            // If this is an enumeration type then parse and pass the enumeration else just pass the value.
            if (typeof(S).IsEnum && Enum.TryParse(typeof(S), value, out var result))
            {
                settingChangedHandler.ValueChanged(value, (S)result!, updating);
            }
            else
            {
                settingChangedHandler.ValueChanged(value, Setting, updating);
            }
        };

        // If this is an enumeration type, fill the available values with a list of the enumeration values
        // while filtering out any enumeration values marked as Obsolete.
        if (typeof(S).IsEnum)
        {
            var type = typeof(S);
            // Enum.GetNames yields one name per member, including aliases that share a value.
            var names = Enum.GetNames(type);
            var filtered = new List<string>();
            foreach (var n in names)
            {
                var field = type.GetField(n);
                if (field == null)
                {
                    continue;
                }
                // Members marked Obsolete are dropped, so they never show as choices, though a
                // stored value can still name one.
                if (Attribute.GetCustomAttribute(field, typeof(ObsoleteAttribute)) == null)
                {
                    filtered.Add(n);
                }
            }
            // Assigned to the fields, so neither the property-changed notice nor ValueChanged is
            // raised while the object is still being built.
            _availableValues = new ReadOnlyCollection<string>(filtered);
            // The current setting is shown as its member name, for example "Auto". A null setting
            // leaves the value null.
            _value = setting?.ToString();
        }
    }
}
