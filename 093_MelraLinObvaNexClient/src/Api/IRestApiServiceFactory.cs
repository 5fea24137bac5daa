/*
 * Builds an IRestApiService from a base URI, credentials provider and network activity service.
 */
using MelraLin.Networking;
using System;

namespace MelraLin.ObvaNex.Client.Api
{
    public interface IRestApiServiceFactory
    {
        IRestApiService Create(Uri baseUri, IOnlineCredentialsProvider onlineCredentialsProvider, INetworkActivityService networkActivityService);
    }
}
