/*
 * Route matrix contracts: a row calculator raising RowCalculated, handler delegates, state and
 * type enums, and the matrix API. Each location has a ushort slot; distance and time lookups take
 * two locations or two slots, and one overload of each also reports an estimated flag.
 */
using System;

namespace Zennetia.GeoBase.InternalAPI.Routing
{
    public interface IRowCalculator
    {
        event EventHandler<RowCalculatedEventArgs> RowCalculated;
    }

    public delegate void RowCalculatedHandler(object sender, RowCalculatedEventArgs args);

    public delegate void MatrixCalculatedHandler(object sender, MatrixEventArgs args);

    public delegate void MatrixCalculatingHandler(object sender, MatrixEventArgs args);

    public enum RouteMatrixState
    {
        /// <summary>
        /// Starts at 1, so default(RouteMatrixState) is 0 and matches neither member.
        /// </summary>
        Ready = 1,
        Busy = 2
    }

    public enum RouteMatrixType
    {
        NoMatrix,
        FileMatrix,
        ContractionHierarchyMatrix,
        MultiThreadMatrix
    }

    public interface IRouteMatrixAPI
    {
        double AddStatusPercentage { get; }
        bool AreSlotNumbersConstant { get; }
        bool AvoidResidentialStreets { get; }
        object Context { get; set; }
        Guid? MatrixIdentifier { get; set; }
        int NumThreads { get; set; }
        /// <summary>
        /// Size and slots are ushort, capping them at 65535.
        /// </summary>
        ushort Size { get; }

        bool Contains(LatLon location);
        LatLon[] GetAllLocations();

        uint GetDistance(LatLon from, LatLon to);
        uint GetDistance(LatLon from, LatLon to, out bool estimated);
        uint GetDistance(ushort from, ushort to);
        uint GetDistance(ushort from, ushort to, out bool estimated);

        LatLon[] GetFlatOrderedLocations();
        LatLon GetLocation(ushort slot);
        LatLon[][] GetOrderedLocations();
        ushort GetSlot(LatLon location);

        float GetTime(LatLon from, LatLon to);
        float GetTime(LatLon from, LatLon to, out bool estimated);
        float GetTime(ushort from, ushort to);
        float GetTime(ushort from, ushort to, out bool estimated);

        void Initialize();
    }
}
