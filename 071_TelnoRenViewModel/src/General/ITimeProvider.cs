/*
 * Exposes the current UTC time behind an internal interface.
 */
using System;

namespace TelnoRen.ViewModel.General
{
    internal interface ITimeProvider
    {
        DateTime UtcNow { get; }
    }
}
