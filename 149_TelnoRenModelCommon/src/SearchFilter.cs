/*
 * Pairs a filter kind with an untyped value to match against.
 */
using System;

namespace TelnoRen.Model.Common
{
    public struct SearchFilter
    {
        public SearchFilterType Type;

        public Object Value;
    }
}
