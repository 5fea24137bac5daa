// Stand-in for BinaryFormatDataStructure: an object read from a .NET Remoting Binary Format (NRBF)
// stream, holding its member values by member name.
using System.Collections.Generic;

namespace BinaryFormatDataStructure
{
    /// <summary>
    /// A class record of the stream. Member values are primitives (boxed), strings, arrays
    /// (typed arrays for primitive element types, object[] otherwise), nested BinaryObjects or
    /// null. Inherited fields keep the stream's "Base+field" names; auto-properties keep their
    /// "&lt;Name&gt;k__BackingField" names; an enum is a BinaryObject with a "value__" member.
    /// </summary>
    public sealed class BinaryObject
    {
        private readonly Dictionary<string, object> _members;

        internal BinaryObject(Dictionary<string, object> members)
        {
            _members = members;
        }

        internal Dictionary<string, object> Members => _members;
    }
}
