/*
 * Supplies the current UTC time from the system clock through ITimeProvider.
 */
using System;


namespace TelnoRen.ViewModel.General
{
    sealed class SystemTimeProvider : ITimeProvider
    {
        public DateTime UtcNow => DateTime.UtcNow;
    }
}
