/*
 * A request writes itself to a stream and reads its reply from another.
 */
using System;
using System.IO;

namespace Zennetia.GeoBase.Internal.Routing.Navigo
{
    interface INavigoRequest
    {
        void WriteToStream(Stream stream);
        void ProcessResponseStream(Stream stream);
        Int32 Timeout { set; get; }
    }
}
