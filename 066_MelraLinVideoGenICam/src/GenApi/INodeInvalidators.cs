/*
 * Shared contract for nodes that list their invalidator names as strings.
 */
using System.Collections.Generic;

namespace MelraLin.Video.GenICam.GenApi;

public interface INodeInvalidators
{
    List<string> PInvalidator { get; }
}
