using ZalreTro;
using System;
using System.Reflection;

/// <summary>
/// An internal struct holding a named value for serialization.
/// Each instance has a value and a name, accessible through 
/// public members.
/// </summary>
internal struct NamedValue2 : IValueWriter
{
    /// <summary>
    /// The value carried by the entry.
    /// Set via constructor and accessible via public property.
    /// </summary>
    /// <seealso cref="Value"/>
    private object value;

    /// <summary>
    /// Reserved value type.
    /// </summary>
    private byte reserved;

    /// <summary>
    /// The name of this entry.
    /// </summary>
    private string name;

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="name">
    /// The entry name
    /// </param>
    /// <param name="value">
    /// The entry value
    /// </param>
    internal NamedValue2(string name, object value) : this(name, value, 0) {
    }

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="name">
    /// The entry name
    /// </param>
    /// <param name="value">
    /// The entry value
    /// </param>
    /// <param name="reserved">
    /// The entry type, reserved field
    /// </param>
    internal NamedValue2(string name, object value, byte reserved)
    {
        this.name = name;
        this.value = value;
        this.reserved = reserved;
    }

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="field">
    /// FieldInfo of an object containing its name
    /// </param>
    /// <param name="target">
    /// The object containing the value of the field
    /// </param>  
    internal NamedValue2(FieldInfo field, object target) : this(field.Name, field.GetValue(target))
    {
    }

    public string Name
    {
        get
        {
            return name;
        }
    }

    /// <summary>
    /// Because this is a struct, Write changes only the copy it is called on. A copy held
    /// elsewhere, or the original behind a boxed interface reference, keeps the old name or value.
    /// </summary>
    public void Write(string newName)
    {
        name = newName;
    }

    public object Value
    {
        get
        {
            return value;
        }
    }

    /// <summary>
    /// A bare null argument binds to Write(string), the more specific overload, and clears the name
    /// rather than the value.
    /// </summary>
    public void Write(object newValue)
    {
        value = newValue;
    }

    public Type ValueType
    {
        get
        {
            // A null value yields a null type, so no type can be recovered for it.
            if (value != null)
            {
                return value.GetType();
            }
            return null;
        }
    }

    /// <summary>
    /// This stays 0 unless the three-argument constructor is used.
    /// </summary>
    public byte Reserved
    {
        get
        {
            return reserved;
        }
    }
}
