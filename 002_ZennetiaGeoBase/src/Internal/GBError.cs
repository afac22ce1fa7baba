/*
 * Error codes numbered implicitly from None = 0, so default(GBError) is None and a zeroed record
 * reports no error; AbortRequested is 38 and DataQueryLimitReached 46. Inserting a member anywhere
 * but the end renumbers every later one, so numbers already stored or passed elsewhere would
 * shift.
 */
namespace Zennetia.GeoBase.Internal
{
    [MakeNativeEnum("gberror_gen.h", "GBError", "GBError")]
    public enum GBError
    {
        None,
        Unknown,
        OutOfMemory,
        CorruptData,
        CouldNotOpenFile,
        MaxOpenGBFSFilesExceeded,
        FileNotFound,
        InvalidFileName,
        InsufficientFilePermissions,
        RoutingMustHaveTwoOrMoreDifferentStops,
        RoutingOutOfMemory,
        CouldNotMapFile,
        NotImplemented,
        InvalidCamFile,
        InvalidAuxiliaryLayer,
        InvalidRegexp,
        NoSuchRepository,
        InvalidArgument,
        InvalidState,
        InvalidOperation,
        HexadeciTreeNotInitialized,
        HexadeciTreeLookupFailed,
        FailedToDecodePNG,
        TemporaryInputOutputOperation,
        InternalRouteError,
        LinkEditError,
        SetLinkSpeedOutOfRange,
        SetLinkSpeedNotSupported,
        WritingNotSupported,
        WriteFailed,
        ReadFailed,
        SeekFailed,
        GetFileSizeFailed,
        PathNotFound,
        FailedToFindPNGInCache,
        JournalFileTooOld,
        JournalFileVersionNotEqual,
        JournalDataSetHashNotEqual,
        AbortRequested,
        RouterExceededMemoryLimit,
        MapStyleVersionMismatch,
        InvalidRepositoryManifest,
        InvalidAccessPath,
        RouteStopTooFarAway,
        LinkWithIdNotFound,

        // Maximum results exceeded
        DataQueryCanceled,
        /// <summary>
        /// Last member, value 46; new codes go after it to keep earlier numbers stable.
        /// </summary>
        DataQueryLimitReached
    }
}
