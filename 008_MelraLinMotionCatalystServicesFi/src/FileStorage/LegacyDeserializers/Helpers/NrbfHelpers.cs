/*
 * Reads values out of object graphs parsed by NRBFReader, using reflection on each BinaryObject's
 * private _members dictionary. Auto-property values are looked up under backing-field keys such as
 * "<Count>k__BackingField". Enum values are unwrapped through their nested "value__" member.
 * Nested collections are reached by walking a path of member names down to a fixed depth. The Get
 * methods throw when a member is missing, TryGetBackingFieldValue returns false, and
 * InspectCollection returns null.
 */
using System.Collections;
using System.Reflection;
using BinaryFormatDataStructure;

namespace MelraLin.MotionCatalyst.Services.Files.FileStorage.LegacyDeserializers.Helpers;

internal static class NrbfHelpers
{
    public static T GetBackingFieldValue<T>(Dictionary<string, object> members, string name, MemberTypes memberType = MemberTypes.Property)
    {
        if (TryGetBackingFieldValue(members, name, out T? value, memberType))
        {
            return value;
        }
        
        throw new KeyNotFoundException("Could not find backing field for " + name);
    }

    public static T GetEnumBackingFieldValue<T>(Dictionary<string, object> members, string propertyName) where T : Enum
    {
        var name = "<" + propertyName + ">k__BackingField";
        // The serialized enum is an object whose "value__" member holds the underlying number,
        // which is cast to T.
        return (T)NrbfHelpers.GetMembers(members[name])["value__"];
    }

    public static Dictionary<string, object> GetMembers(object obj)
    {
        // _members is a non-public field of the parsed object, so it is read by reflection. The
        // method throws if the field is absent or null.
        var field = obj.GetType().GetField("_members", BindingFlags.Instance | BindingFlags.NonPublic);
        if (field is null || field.GetValue(obj) is null)
        {
            throw new InvalidOperationException("Could not find _members field in BinaryObject");
        }
        return (Dictionary<string, object>)field.GetValue(obj)!;
    }
    
    /// <summary>
    /// Follows itemsKeyFilter[currentDepth] one level per call and returns the first non-null value
    /// found at targetDepth. itemsKeyFilter needs at least targetDepth entries. For example, with
    /// filter ["_items"] and targetDepth 1, depth 0 selects the "_items" member and the next call
    /// returns it unchanged.
    /// </summary>
    public static object? InspectCollection(object? obj, int targetDepth, int currentDepth, string[] itemsKeyFilter)
    {
        if (obj is null)
        {
            return null;
        }

        if (currentDepth == targetDepth)
        {
            return obj;
        }

        if (GetMembers(obj) is not IDictionary members)
        {
            return null;
        }
        
        foreach (DictionaryEntry kvp in members)
        {
            // Key matching ignores case, and non-string keys are not filtered, so they are always
            // descended into.
            if (kvp.Key is string keyStr && !String.Equals(keyStr, itemsKeyFilter[currentDepth], StringComparison.InvariantCultureIgnoreCase))
            {
                continue;
            }

            var value = kvp.Value;
            if (value is null)
            {
                continue;
            }

            var result = InspectCollection(value, targetDepth, currentDepth + 1, itemsKeyFilter);
            if (result is not null)
            {
                return result;
            }
        }

        return null;
    }
    
    public static bool TryGetBackingFieldValue<T>(Dictionary<string, object> members, string name, out T value, MemberTypes memberType = MemberTypes.Property)
    {
        // Field names are used as given, while property names are turned into the compiler's
        // backing-field key. Any other member type throws.
        var key = memberType switch
                  {
                      MemberTypes.Field    => name,
                      MemberTypes.Property => "<" + name + ">k__BackingField",
                      _                    => throw new NotSupportedException()
                  };

        if (members.TryGetValue(key, out var backing))
        {
            // This is an unboxing cast, so the stored value must be exactly T. A mismatch throws
            // InvalidCastException instead of returning false.
            value = (T)backing;
            return true;
        }

        value = default;
        return false;
    }

}
