/*
 * Node invalidation contract with one call that invalidates a node and one that subscribes to a
 * node.
 */
using System;

namespace MelraLin.Video.GenICam.GenApi;

public interface IGenApiTypeInvalidationCache
{
    void  Invalidate(INodeAttributeTemplate node);

    /// <summary>
    /// The returned IDisposable is the only way this interface gives to end a subscription, so
    /// callers must keep it and dispose it.
    /// </summary>
    IDisposable RegisterForInvalidationNotification(INodeAttributeTemplate node, Action<INodeAttributeTemplate> action);
}
