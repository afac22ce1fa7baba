/*
 * Client side of the contraction hierarchy protocol. SendMessage sends a request and returns a
 * ResponseStream; its overloads take a plain timeout, a timeout plus cancellation, or both as
 * cancellation statuses, so timeout and caller cancellation stay separate signals.
 */
#region Using Directives

using System.Collections.Generic;

#endregion

namespace Zennetia.GeoBase.Internal.Routing.ContractionHierarchy
{
    /// <summary>
    /// Used for communicating with the contract hierarchy server.
    /// </summary>
    [Unobfuscated]
    internal interface IContractionHierarchiesProtocol
    {
        #region Client

        Client Client { get; set; }

        #endregion

        string Identifier { get; }

        Dictionary<string, object> ClientProperties { get; set; }

        ResponseStream SendMessage(System.TimeSpan timeout, Request request);
        ResponseStream SendMessage(System.TimeSpan timeout, Request request, Zennetia.GeoBase.Concurrency.ICancellationStatus cancellationToken);
        ResponseStream SendMessage(Request request, Zennetia.GeoBase.Concurrency.ICancellationStatus timeoutToken, Zennetia.GeoBase.Concurrency.ICancellationStatus cancellationToken);
    }
}
