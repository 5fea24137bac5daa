/*
 * Maps CLR types to and from SerializedType kinds and their text names, and turns the type
 * information written to XML back into Type objects. GetSerializedTypeOf picks the kind when
 * writing, and GetSerializedTypeName and ParseSerializedType convert that kind to and from its XML
 * text. On reading, ToClrType, FindTypeByGuid and FindTypeByName recover the type. The two type
 * lookups scan the loaded assemblies and cache each hit in static dictionaries that every caller
 * shares. CreateInstance builds an object through a constructor that takes an MxSerializationInfo
 * and an MxSerializationType.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using ZalreTro;

internal sealed class SerializationHelper
{
    /// <summary>
    /// Keyed by simple assembly name, a separator string and the type name; only successful lookups
    /// are stored.
    /// </summary>
    private static Dictionary<string, Type> typesByName = new Dictionary<string, Type>();
    /// <summary>
    /// Guid-to-type cache filled by FindTypeByGuid; only types that were found are added.
    /// </summary>
    private static Dictionary<Guid, Type> typesByGuid = new Dictionary<Guid, Type>();
    /// <summary>
    /// The exact constructor parameter list that CreateInstance searches for.
    /// </summary>
    public static readonly Type[] SerializationCtorTypes = new Type[] { typeof(MxSerializationInfo), typeof(MxSerializationType) };

    /// <summary>
    /// Returns Guid.Empty for a null type or a type with no ClassIdAttribute declared on itself,
    /// because inherited attributes are not searched. When there are several, the first attribute
    /// wins.
    /// </summary>
    public static Guid GetTypeGuid(Type type)
    {
        if (type == null)
        {
            return Guid.Empty;
        }
        ClassIdAttribute[] attributes = (ClassIdAttribute[]) type.GetCustomAttributes(typeof(ClassIdAttribute), false);
        if (attributes.Length <= 0)
        {
            return Guid.Empty;
        }
        return attributes[0].GetGuid();
    }

    /// <summary>
    /// Climbs the base-type chain while each type has its own ClassId. For C : B : A, with C and B
    /// tagged and A not, the result is [C, B]. An untagged type gives an empty list.
    /// </summary>
    public static ICollection<Guid> GetBaseTypeGuids(Type type)
    {
        LinkedList<Guid> guids = new LinkedList<Guid>();
        Guid guid = GetTypeGuid(type);
        while (!Guid.Empty.Equals(guid))
        {
            guids.AddLast(guid);
            type = type.BaseType;
            guid = GetTypeGuid(type);
        }
        return guids;
    }

    public static bool HasTypeGuid(Type type)
    {
        return GetTypeGuid(type) != Guid.Empty;
    }

    /// <summary>
    /// Only a SerializationVersionAttribute declared directly on the type counts; without one this
    /// throws.
    /// </summary>
    public static int GetSerializationVersion(Type type)
    {
        SerializationVersionAttribute[] attributes = (SerializationVersionAttribute[]) type.GetCustomAttributes(typeof(SerializationVersionAttribute), false);
        if (attributes.Length == 0)
        {
            throw new Exception(ResourceStrings.LookupString(1965459770) + type.ToString());
        }
        return attributes[0].GetVersion();
    }

    public static Type FindTypeByName(string typeName, string assemblyName)
    {
        // Reduces a full display name to its simple name, so cache keys and the comparison below
        // ignore version, culture and key token.
        string shortName = new AssemblyName(assemblyName).Name;
        if (!shortName.Equals(assemblyName))
        {
            assemblyName = shortName;
        }
        string key = assemblyName + ResourceStrings.LookupString(1965459965) + typeName;
        if (typesByName.ContainsKey(key))
        {
            return typesByName[key];
        }
        // On a cache miss, searches each loaded assembly with the same simple name; the first one
        // that defines the type wins and is cached. A miss returns null and is not cached, so
        // later calls search again.
        foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
        {
            if (new AssemblyName(assembly.FullName).Name.Equals(assemblyName))
            {
                Type type = assembly.GetType(typeName);
                if (type != null)
                {
                    typesByName.Add(key, type);
                    return type;
                }
            }
        }
        return null;
    }

    public static Type FindTypeByGuid(Guid guid)
    {
        // An empty guid returns null without scanning.
        if (!Guid.Empty.Equals(guid))
        {
            if (typesByGuid.ContainsKey(guid))
            {
                return typesByGuid[guid];
            }
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                // Only assemblies whose full name contains one of two looked-up strings are
                // searched, type by type.
                if (assembly.FullName.Contains(ResourceStrings.LookupString(1965459909)) || assembly.FullName.Contains(ResourceStrings.LookupString(1965459919)))
                {
                    foreach (Type type in assembly.GetTypes())
                    {
                        if (GetTypeGuid(type).Equals(guid))
                        {
                            // The first type whose own ClassId matches is cached and returned.
                            typesByGuid.Add(guid, type);
                            return type;
                        }
                    }
                }
            }
        }
        return null;
    }

    public static SerializedType GetSerializedType(object obj)
    {
        if (obj != null)
        {
            return GetSerializedTypeOf(obj.GetType());
        }
        return SerializedType.Null;
    }

    /// <summary>
    /// Exact checks come first, so the primitives, DateTime, TimeSpan, decimal and string each get
    /// their own kind. After them come arrays, enums, guid-tagged interfaces, guid-tagged types
    /// that implement a named interface, and Object for types under two namespace prefixes.
    /// Anything else throws NotSupportedException.
    /// </summary>
    public static SerializedType GetSerializedTypeOf(Type type)
    {
        if (type == typeof(bool))
        {
            return SerializedType.Boolean;
        }
        if (type == typeof(char))
        {
            return SerializedType.Char;
        }
        if (type == typeof(sbyte))
        {
            return SerializedType.Int8;
        }
        if (type == typeof(byte))
        {
            return SerializedType.UInt8;
        }
        if (type == typeof(short))
        {
            return SerializedType.Int16;
        }
        if (type == typeof(ushort))
        {
            return SerializedType.UInt16;
        }
        if (type == typeof(int))
        {
            return SerializedType.Int32;
        }
        if (type == typeof(uint))
        {
            return SerializedType.UInt32;
        }
        if (type == typeof(long))
        {
            return SerializedType.Int64;
        }
        if (type == typeof(ulong))
        {
            return SerializedType.UInt64;
        }
        if (type == typeof(float))
        {
            return SerializedType.Single;
        }
        if (type == typeof(double))
        {
            return SerializedType.Double;
        }
        if (type == typeof(DateTime))
        {
            return SerializedType.DateTime;
        }
        if (type == typeof(TimeSpan))
        {
            return SerializedType.TimeSpan;
        }
        if (type == typeof(decimal))
        {
            return SerializedType.Decimal;
        }
        if (type == typeof(string))
        {
            return SerializedType.String;
        }
        // Matches any array type, whatever its element type or rank.
        if (type.IsSubclassOf(typeof(Array)))
        {
            return SerializedType.Array;
        }
        if (type.IsEnum)
        {
            return SerializedType.Enum;
        }
        // An interface needs only its own ClassId to count as guid-tagged.
        if (type.IsInterface && HasTypeGuid(type))
        {
            return SerializedType.SerializableGuidObject2;
        }
        // GetInterface looks the interface up by its name string, and a ClassId on the type itself
        // is still required.
        if (type.GetInterface(ResourceStrings.LookupString(1965459932)) != null && HasTypeGuid(type))
        {
            return SerializedType.SerializableGuidObject2;
        }
        if (type.Namespace.StartsWith(ResourceStrings.LookupString(1965459882)) || type.Namespace.StartsWith(ResourceStrings.LookupString(1965459897)))
        {
            return SerializedType.Object;
        }
        throw new NotSupportedException(ResourceStrings.LookupString(1965459849));
    }

    /// <summary>
    /// Inverse of GetSerializedTypeOf for the kinds that map to one fixed type. Null and Object
    /// give object, and Array gives System.Array. Enum throws, because the kind does not record
    /// which enum it was. Kinds not listed fall through to object.
    /// </summary>
    public static Type ToClrType(SerializedType type)
    {
        switch (type)
        {
            case SerializedType.Array:
                return typeof(Array);

            case SerializedType.Boolean:
                return typeof(bool);

            case SerializedType.Char:
                return typeof(char);

            case SerializedType.DateTime:
                return typeof(DateTime);

            case SerializedType.Decimal:
                return typeof(decimal);

            case SerializedType.Double:
                return typeof(double);

            case SerializedType.Int16:
                return typeof(short);

            case SerializedType.UInt16:
                return typeof(ushort);

            case SerializedType.Int32:
                return typeof(int);

            case SerializedType.UInt32:
                return typeof(uint);

            case SerializedType.Int64:
                return typeof(long);

            case SerializedType.UInt64:
                return typeof(ulong);

            case SerializedType.UInt8:
                return typeof(byte);

            case SerializedType.Int8:
                return typeof(sbyte);

            case SerializedType.Null:
                return typeof(object);

            case SerializedType.Object:
                return typeof(object);

            case SerializedType.Single:
                return typeof(float);

            case SerializedType.String:
                return typeof(string);

            case SerializedType.TimeSpan:
                return typeof(TimeSpan);

            case SerializedType.Enum:
                throw new NotSupportedException("Please examine the HEADER attribute data for this array to determine what its type is.");
        }
        return typeof(object);
    }

    public static object CreateInstance(Type type, MxSerializationInfo info, MxSerializationType context)
    {
        // Matches a public or non-public instance constructor with exactly the
        // SerializationCtorTypes parameters; if there is none, ArgumentException is thrown.
        ConstructorInfo constructor = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, SerializationCtorTypes, null);
        object instance = null;
        if (constructor != null)
        {
            try
            {
                instance = constructor.Invoke(new object[] { info, context });
            }
            catch (TargetInvocationException exception)
            {
                // Passes on the constructor's own exception rather than the reflection wrapper
                // around it.
                throw exception.InnerException;
            }
            catch (Exception)
            {
            }
        }
        else
        {
            throw new ArgumentException(ResourceStrings.LookupString(1965460005) + type + ResourceStrings.LookupString(1965460009));
        }
        return instance;
    }

    /// <summary>
    /// These names are written to ObjectType elements and attributes, and they must match
    /// ParseSerializedType exactly so that each written name reads back as the same kind.
    /// </summary>
    public static string GetSerializedTypeName(SerializedType type)
    {
        switch (type)
        {
            case SerializedType.Null: return "Null";
            case SerializedType.EndObject: return "EndObject";
            case SerializedType.Object: return "Object";
            case SerializedType.SerializableGuidObject: return "SerializableGuidObject";
            case SerializedType.SerializableGuidObject2: return "SerializableGuidObject2";
            case SerializedType.Boolean: return "Boolean";
            case SerializedType.Char: return "Char";
            case SerializedType.DateTime: return "DateTime";
            case SerializedType.TimeSpan: return "TimeSpan";
            case SerializedType.Decimal: return "Decimal";
            case SerializedType.Double: return "Double";
            case SerializedType.Single: return "Single";
            case SerializedType.Int8: return "Int8";
            case SerializedType.UInt8: return "UInt8";
            case SerializedType.Int16: return "Int16";
            case SerializedType.UInt16: return "UInt16";
            case SerializedType.Int32: return "Int32";
            case SerializedType.UInt32: return "UInt32";
            case SerializedType.Int64: return "Int64";
            case SerializedType.UInt64: return "UInt64";
            case SerializedType.String: return "String";
            case SerializedType.Enum: return "Enum";
            case SerializedType.Array: return "Array";
            default: throw new Exception(ResourceStrings.LookupString(1965460405));
        }
    }

    /// <summary>
    /// Matching is exact and case-sensitive; any other text, including null from a missing
    /// attribute, throws.
    /// </summary>
    public static SerializedType ParseSerializedType(string value_)
    {
        switch (value_)
        {
            case "Null": return SerializedType.Null;
            case "EndObject": return SerializedType.EndObject;
            case "Object": return SerializedType.Object;
            case "SerializableGuidObject": return SerializedType.SerializableGuidObject;
            case "SerializableGuidObject2": return SerializedType.SerializableGuidObject2;
            case "Boolean": return SerializedType.Boolean;
            case "Char": return SerializedType.Char;
            case "DateTime": return SerializedType.DateTime;
            case "TimeSpan": return SerializedType.TimeSpan;
            case "Decimal": return SerializedType.Decimal;
            case "Double": return SerializedType.Double;
            case "Single": return SerializedType.Single;
            case "Int8": return SerializedType.Int8;
            case "UInt8": return SerializedType.UInt8;
            case "Int16": return SerializedType.Int16;
            case "UInt16": return SerializedType.UInt16;
            case "Int32": return SerializedType.Int32;
            case "UInt32": return SerializedType.UInt32;
            case "Int64": return SerializedType.Int64;
            case "UInt64": return SerializedType.UInt64;
            case "String": return SerializedType.String;
            case "Enum": return SerializedType.Enum;
            case "Array": return SerializedType.Array;
        }
        throw new Exception("Invalid SerializedType read from XML data");
    }
}
