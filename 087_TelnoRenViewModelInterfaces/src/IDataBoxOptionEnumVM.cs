/*
 * Declares enumerated data box options. The untyped form offers a read-only list of value strings
 * and a current string Value. The generic form, limited to enum types, adds a typed EnumValue on
 * top of that.
 */
using System;
using System.Collections.ObjectModel;

namespace TelnoRen.ViewModel.Interfaces
{
    public interface IDataBoxOptionEnumVM : IDataBoxOptionVM
    {
        ReadOnlyCollection<string> Values { get; }

        string Value { get; set; }
    }

    /// <summary>
    /// Known enum types
    /// </summary>
    /// <typeparam name="T">Enum type</typeparam>
    public interface IDataBoxOptionEnumVM<T> : IDataBoxOptionEnumVM
        where T : Enum
    {
        T EnumValue { get; set; }
    }
}
