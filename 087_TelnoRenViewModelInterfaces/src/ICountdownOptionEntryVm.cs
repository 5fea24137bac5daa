/*
 * Pairs a countdown option Name with its TimeSpan Time value.
 */
using System;

namespace TelnoRen.ViewModel.Interfaces
{
    public interface ICountdownOptionEntryVm
    {
        string Name { get; }

        TimeSpan Time { get; }
    }
}
