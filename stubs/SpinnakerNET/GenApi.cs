// Stand-in for SpinnakerNET.GenApi (FLIR Spinnaker .NET, device SDK, not served): the GenICam node
// types as the callers use them. No camera is found here, so no node map is ever filled.
using System;
using System.Collections.Generic;
using System.Linq;

namespace SpinnakerNET.GenApi
{
    public interface INode
    {
        string Name { get; }
        string Description { get; }
        string DisplayName { get; }
        IEnumerable<INode> Children { get; }
        event Action<INode> Updated;
        bool IsAvailable { get; }
        bool IsReadable { get; }
        bool IsWritable { get; }
        bool IsImplemented { get; }
        void Invalidate();
    }

    public interface IString : INode
    {
        string Value { get; set; }
    }

    /// <summary>
    /// An integer node (IInteger is the same node as the callers name it).
    /// </summary>
    public interface Integer : INode
    {
        long Value { get; set; }
        long Min { get; }
        long Max { get; }
        long Increment { get; }
    }

    public interface IInteger : Integer
    {
    }

    public interface IFloat : INode
    {
        double Value { get; set; }
        double Min { get; }
        double Max { get; }
        double Increment { get; }
        string Unit { get; }
    }

    public interface IBool : INode
    {
        bool Value { get; set; }
    }

    public interface ICommand : INode
    {
        void Execute();
        bool IsDone();
    }

    /// <summary>
    /// An entry of an enumeration node (IEnumEntry is the same entry as the callers name it).
    /// </summary>
    public interface EnumEntry : INode
    {
        string Symbolic { get; }
        long Value { get; }
    }

    public interface IEnumEntry : EnumEntry
    {
    }

    public interface IEnum : INode
    {
        EnumValue Value { get; set; }
        EnumEntry[] Entries { get; }
        IEnumerable<string> Symbolics { get; }
        IEnumEntry GetEntryByName(string symbolic);
    }

    /// <summary>
    /// The current entry of an enumeration node, by symbolic name and by integer value.
    /// </summary>
    public readonly struct EnumValue
    {
        public EnumValue(string symbolic, long value)
        {
            String = symbolic;
            Int = value;
        }

        public string String { get; }

        public long Int { get; }

        public static implicit operator EnumValue(long value) => new(value.ToString(System.Globalization.CultureInfo.InvariantCulture), value);

        public static implicit operator EnumValue(string symbolic) => new(symbolic, 0);

        public static implicit operator long(EnumValue value) => value.Int;

        public static bool operator ==(EnumValue value, string symbolic) => value.String == symbolic;

        public static bool operator !=(EnumValue value, string symbolic) => value.String != symbolic;

        public override bool Equals(object obj) => obj is EnumValue other && other.String == String && other.Int == Int;

        public override int GetHashCode() => HashCode.Combine(String, Int);

        public override string ToString() => String;
    }

    /// <summary>
    /// The nodes of a device, by name.
    /// </summary>
    public interface INodeMap : IEnumerable<KeyValuePair<string, INode>>
    {
        INode this[string name] { get; }

        T GetNode<T>(string name) where T : class, INode;
    }
}
