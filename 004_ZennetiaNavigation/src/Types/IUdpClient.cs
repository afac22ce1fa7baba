using System;
using System.Net;

namespace Zennetia.Navigation.Types
{
    /// <summary>
    /// Interface that allows swaping between a normal UdpClient and a derived MockUdpClient
    /// for testing derived classes.
    /// </summary>
    public interface IUdpClient : IDisposable
    {
        /// <summary>
        /// Makes a datagram connection to a specified endpoint.
        /// </summary>
        /// <param name="endpoint">The endpoint to connect to.</param>
        void Connect(IPEndPoint endpoint);

        /// <summary>
        /// Allow the socket's Connect method to be called again.
        /// </summary>
        /// <remarks>Required on Android, otherwise the Connect method can only be called once and never again.</remarks>
        void Reset();

        /// <summary>
        /// Each BeginReceive needs one EndReceive with the same IAsyncResult.
        /// </summary>
        IAsyncResult BeginReceive(AsyncCallback callback, Object state);

        /// <summary>
        /// remoteEndPoint is passed by ref and is filled with the sender of the datagram.
        /// </summary>
        byte[] EndReceive(IAsyncResult asyncResult, ref IPEndPoint remoteEndPoint);

        /// <summary>
        /// Sends the first length bytes of data.
        /// </summary>
        int Send(byte[] data, int length);
    }
}
