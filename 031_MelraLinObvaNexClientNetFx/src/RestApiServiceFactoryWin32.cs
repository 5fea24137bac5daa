/*
 * Builds the RestSharp-backed API service; each Create call returns a new RestApiServiceWin32
 * holding the given base URI, credentials provider and network activity service, which defaults to
 * null.
 */
using System;
using MelraLin.Networking;
using MelraLin.ObvaNex.Client.Api;

namespace MelraLin.ObvaNex.Client.NetFx
{
    public class RestApiServiceFactoryWin32 : IRestApiServiceFactory
    {
        public IRestApiService Create(
            Uri baseUri,
            IOnlineCredentialsProvider onlineCredentialsProvider,
            INetworkActivityService networkActivityService = null)
        {
            return new RestApiServiceWin32(baseUri, onlineCredentialsProvider, networkActivityService);
        }
    }
}
