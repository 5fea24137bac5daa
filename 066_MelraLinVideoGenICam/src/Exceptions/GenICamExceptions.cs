using MelraLin.Utils.Extensions;
using System;

namespace MelraLin.Video.GenICam.Exceptions;

/// <summary>
/// GenICam Base Node exceptions
/// </summary>
public abstract class GenICamNodeException : Exception
{
    /// <summary>
    /// GenICam Base Node exceptions
    /// </summary>
    protected GenICamNodeException(string message, string nodeName) : base(message)
    {
        // Records the node name, or the joined list of names, in the exception data so handlers
        // can tell which node failed without parsing the message text, the message staying the
        // same for every node of one kind.
        this.AddData("nodeName", nodeName);
    }
}
/// <summary>
/// Exception for node not found
/// </summary>
public sealed class GenICamNodeNotFoundException : GenICamNodeException
{
    /// <summary>
    /// Exception for node not found
    /// </summary>
    public GenICamNodeNotFoundException(string nodeName) : base("Node not found", nodeName) { }


    /// <summary>
    /// Exception for nodes not found
    /// </summary>
    public GenICamNodeNotFoundException(string[] settingNames) : base("Nodes not found", string.Join(", ", settingNames)) { }
}

/// <summary>
/// Exception for node not supported
/// </summary>
public sealed class GenICamNodeNotSupportedException : GenICamNodeException
{
    /// <summary>
    /// Exception for node not supported
    /// </summary>
    public GenICamNodeNotSupportedException(string nodeName) : base("Node not supported in our implementation", nodeName) { }
}

/// <summary>
/// Exception for node being of wrong/unexpected type
/// </summary>
public sealed class GenICamNodeWrongTypeException : GenICamNodeException
{
    /// <summary>
    /// Exception for node being of wrong/unexpected type
    /// </summary>
    public GenICamNodeWrongTypeException(string nodeName) : base("Node is wrong/unexpected type", nodeName) { }
}
