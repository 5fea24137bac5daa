/*
 * Describes one request: a resource string, query parameters and a body object.
 */
using System.Collections.Generic;

namespace MelraLin.ObvaNex.Client.Api
{
    public interface IRestApiRequest
    {
        string ApiResource { get; }
        Dictionary<string, string> QueryParameters { get; }
        object Content { get; }
    }
}
