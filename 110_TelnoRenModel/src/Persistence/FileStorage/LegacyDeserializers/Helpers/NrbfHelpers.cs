/*
 * Reads values out of object graphs parsed from NRBF binary-formatter data, where each node keeps
 * its serialized members in a private _members dictionary reached by reflection. GetMembers
 * exposes that dictionary. The backing-field getters turn a property or field name into the stored
 * key and cast the value. InspectCollection follows a path of key names down nested members to
 * reach wrapped collection arrays.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using BinaryFormatDataStructure;

namespace TelnoRen.Model.Persistence.FileStorage.LegacyDeserializers.Helpers;

internal static class NrbfHelpers
{
    public static T GetBackingFieldValue<T>(Dictionary<string, object> members, string name, MemberTypes memberType = MemberTypes.Property)
    {
        if (TryGetBackingFieldValue<T>(members, name, out var value, memberType))
            return value;
        else
            throw new KeyNotFoundException($"Could not find backing field for {name}");
    }

    /// <summary>
    /// An enum is stored as an object whose value__ member holds the underlying number, which is
    /// then cast to T.
    /// </summary>
    public static T GetEnumBackingFieldValue<T>(Dictionary<string, object> members, string propertyName) where T : Enum
        => (T) NrbfHelpers.GetMembers(members[$"<{propertyName}>k__BackingField"])["value__"];

    /// <summary>
    /// Throws InvalidOperationException if obj's type has no private _members instance field, so
    /// every node passed in must be a parsed NRBF object.
    /// </summary>
    public static Dictionary<string, object> GetMembers(object obj)
    {
        var field = obj.GetType().GetField("_members", BindingFlags.NonPublic | BindingFlags.Instance);
        if (field == null)
            throw new InvalidOperationException("Could not find _members field in BinaryObject");

        return (Dictionary<string, object>) field.GetValue(obj)!;
    }

    /// <summary>
    /// Inspects a data structure parsed from NRBF using reflection and pattern matching.
    /// </summary>
    /// <param name="obj">The object to inspect; usually a <see cref="BinaryObject"/>.</param>
    /// <param name="targetDepth">The nested level to extract.</param>
    /// <param name="currentDepth">The current level in the tree.</param>
    /// <param name="itemsKeyFilter">Only string keys matching the name given for the current level will be inspected.</param>
    public static object? InspectCollection(object? obj, int targetDepth, int currentDepth, string[] itemsKeyFilter)
    {
        if (obj == null)
        {
            return null;
        }

        if (currentDepth == targetDepth)
        {
            return obj;
        }

        // The search is depth-first. At each level it follows only string keys equal, ignoring
        // case, to itemsKeyFilter[currentDepth], skips null values, and returns the first non-null
        // result found at targetDepth. For example, targetDepth 1 with ["_items"] returns the
        // value of the root's _items member.
        if (GetMembers(obj) is IDictionary members)
        {
            foreach (DictionaryEntry entry in members)
            {
                if (entry.Key is string key && !string.Equals(key, itemsKeyFilter[currentDepth], StringComparison.InvariantCultureIgnoreCase))
                    continue;

                if (entry.Value is object value)
                {
                    var result = InspectCollection(value, targetDepth, currentDepth + 1, itemsKeyFilter);
                    if (result != null)
                    {
                        return result;
                    }
                }
            }
        }

        return null;
    }

    public static bool TryGetBackingFieldValue<T>(Dictionary<string, object> members, string name, [NotNullWhen(true)] out T value, MemberTypes memberType = MemberTypes.Property)
    {
        // A property is stored under "<Name>k__BackingField" and a field under its own name; any
        // other member type throws NotSupportedException before the lookup.
        var key = memberType == MemberTypes.Property
            ? $"<{name}>k__BackingField"
            : memberType == MemberTypes.Field
                ? name
                : throw new NotSupportedException();

        if (members.TryGetValue(key, out var backingField))
        {
            // This is an unboxing cast, so T must match the stored type exactly; a stored int read
            // as double throws InvalidCastException.
            value = (T) backingField;
            return true;
        }
        else
        {
            value = default!;
            return false;
        }
    }
}
