/*
 * Pairs a SearchFilterType with an untyped object Value, so each filter carries its own kind.
 */
using System;

namespace TelnoRen.Model.Persistence.DB
{
    public enum SearchFilterType
    {
        Favorite,
        Club,
        LaunchMonitor
    }
    public struct SearchFilter
    {
        public SearchFilterType Type;
        public object Value;
    }
}
