/*
 * Disposable runtime node with readable and writable flags and an Updated event that carries an
 * IGenICamNode.
 */
using System;

namespace MelraLin.Video.GenICam;

public interface IGenICamNode : IDisposable
{
    event Action<IGenICamNode> Updated;

    string Description { get; }
    string DisplayName { get; }
    bool IsReadable { get; }
    bool IsWritable { get; }
    string Name { get; }
}
