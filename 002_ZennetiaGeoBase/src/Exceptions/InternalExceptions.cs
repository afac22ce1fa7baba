/*
 * Internal error codes, numbered consecutively from 1000 to 1033.
 */
using System;

namespace Zennetia.GeoBase.Exceptions {
    [Serializable]
    internal enum InternalExceptions {
        /// <summary>
        /// Every member has an explicit value, so a new code takes 1034, and changing an existing
        /// value changes what that code means.
        /// </summary>
        MultiThreadMatrixOddNumberOfStops = 1000,
        XheoActivatingError = 1001,
        XheoMakeSerialNumberError = 1002,
        XheoRetrieveBuffSizeError = 1003,
        XheoGetAdapterInfoError = 1004,
        XheoE_AllowedAlreadySet = 1005,
        XheoE_VersionOrder = 1006,
        XheoRadixInvalid = 1007,
        XheoJacobiDefinedOnlyForOddInt = 1008,
        XheoArgumentMustBeOdd = 1009,
        JSONNewObjectNotExpected = 1010,
        JSONWriteEndObjectButNotObject = 1011,
        JSONNewArrayNotExpected = 1012,
        JSONMemberNotExpected = 1013,
        JSONWriteEndArrayButNotArray = 1014,
        JSONIdentifierNotExpected = 1015,
        JSONIdentifierAlreadyWritten = 1016,
        JSONIDRefNotExpected = 1017,
        JSONValueNotExpected = 1018,
        JSONStreamNotWritable = 1019,
        RouteNonExistantRouteGuid = 1020,
        PrimitiveValueCannotBeSerialized = 1021,
        AuthBadUsername = 1022,
        AuthBadIPRangeMask = 1023,
        GPSDevicePointerNotValid = 1024,
        AttemptedToFreeNullPointer = 1025,
        DestinationPointNotOnLink = 1026,
        OriginPointNotOnLink = 1027,
        InvalidToOrFromPoint = 1028,
        CannotDetermineLegality = 1029,
        InvalidWmsRequest = 1030,
        InvalidTileRequestType = 1031,
        TileRequestError = 1032,
        DirectionsAngleNotNormalized = 1033,
    }
}
