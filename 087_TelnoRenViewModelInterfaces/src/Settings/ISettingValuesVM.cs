/*
 * Exposes a read-only list of values; because T is covariant, a list of a derived type serves
 * where a base type is expected.
 */
using System.Collections.Generic;

namespace TelnoRen.ViewModel.Interfaces.Settings
{
    public interface ISettingValuesVM<out T>
    {
        IReadOnlyList<T> Values { get; }
    }
}
