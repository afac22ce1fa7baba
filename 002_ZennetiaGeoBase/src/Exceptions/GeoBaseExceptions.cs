using System;
using System.Collections.Generic;

namespace Zennetia.GeoBase.Exceptions
{
	// The exception types thrown by GeoBase's managed code; each carries the message its thrower gives.

	public class AnouncementsNotSupportedException : Exception
	{
		public AnouncementsNotSupportedException(string message)
			: base(message)
		{
		}
	}

	public class BoundingBoxOperationException : Exception
	{
		public BoundingBoxOperationException(string message)
			: base(message)
		{
		}
	}

	public class CircularReferenceException : Exception
	{
		public CircularReferenceException(string message)
			: base(message)
		{
		}
	}

	public class ConfigurationException : Exception
	{
		public ConfigurationException(string message)
			: base(message)
		{
		}
	}

	public class CountryUnavailableException : Exception
	{
		public CountryUnavailableException(string message)
			: base(message)
		{
		}
	}

	public class CultureNotAvailableException : Exception
	{
		public CultureNotAvailableException(string message)
			: base(message)
		{
		}
	}

	public class DatabaseException : Exception
	{
		public DatabaseException(string message)
			: base(message)
		{
		}
	}

	public class DirectionsFactoryDataException : Exception
	{
		public DirectionsFactoryDataException(string message)
			: base(message)
		{
		}
	}

	public class DirectionsFactoryMovementsException : Exception
	{
		public DirectionsFactoryMovementsException(string message)
			: base(message)
		{
		}
	}

	public class DirectionsFactoryPointsException : Exception
	{
		public DirectionsFactoryPointsException(string message)
			: base(message)
		{
		}
	}

	public class GeoBaseInternalException : Exception
	{
		public GeoBaseInternalException(string message)
			: base(message)
		{
		}

		public GeoBaseInternalException(string message, Exception innerException)
			: base(message, innerException)
		{
		}

		/// <summary>A fault the code numbers; its name is the message.</summary>
		internal GeoBaseInternalException(InternalExceptions code)
			: this(code.ToString(), code)
		{
		}

		/// <summary>
		/// Code is set only by these two constructors. An instance made by the public ones has the
		/// enum's default value.
		/// </summary>
		internal GeoBaseInternalException(string message, InternalExceptions code)
			: base(message)
		{
			Code = code;
		}

		/// <summary>The number of the fault, when it has one.</summary>
		internal InternalExceptions Code { get; private set; }
	}

	public class InternalGeoCoderException : Exception
	{
		public InternalGeoCoderException(string message)
			: base(message)
		{
		}
	}

	public class InvalidAddressParityException : Exception
	{
		public InvalidAddressParityException(string message)
			: base(message)
		{
		}
	}

	public class InvalidJSONNameException : Exception
	{
		public InvalidJSONNameException(string message)
			: base(message)
		{
		}
	}

	public class InvalidLatLonException : Exception
	{
		public InvalidLatLonException(string message)
			: base(message)
		{
		}
	}

	public class InvalidLicenseException : Exception
	{
		public InvalidLicenseException(string message)
			: base(message)
		{
		}
	}

	public class InvalidSchemaException : Exception
	{
		public InvalidSchemaException(string message)
			: base(message)
		{
		}
	}

	public class JSONFormatException : Exception
	{
		public JSONFormatException(string message)
			: base(message)
		{
		}
	}

	public class JSONTokenException : Exception
	{
		public JSONTokenException(string message)
			: base(message)
		{
		}
	}

	public class JournalTooOldException : Exception
	{
		public JournalTooOldException(string message)
			: base(message)
		{
		}
	}

	/// <summary>An IAsyncResult handed to an End call that its Begin call did not make.</summary>
	public class InvalidAsyncResult : Exception
	{
		public InvalidAsyncResult(string message)
			: base(message)
		{
		}
	}

	public class JournalVersionUnsupported : Exception
	{
		public JournalVersionUnsupported(string message)
			: base(message)
		{
		}
	}

	public class JournalDataSetHashNotEqual : Exception
	{
		public JournalDataSetHashNotEqual(string message)
			: base(message)
		{
		}
	}

	public class LinkEditException : Exception
	{
		public LinkEditException(string message)
			: base(message)
		{
		}

		public LinkEditException(string message, Exception innerException)
			: base(message, innerException)
		{
		}
	}

	public class MapLabelException : Exception
	{
		public MapLabelException(string message)
			: base(message)
		{
		}
	}

	public class MessagesBundleException : Exception
	{
		public MessagesBundleException(string message)
			: base(message)
		{
		}
	}

	public class MessagesBundleTypeMissingException : Exception
	{
		public MessagesBundleTypeMissingException(string message)
			: base(message)
		{
		}
	}

	public class NoGeoCoderException : Exception
	{
		public NoGeoCoderException(string message)
			: base(message)
		{
		}
	}

	public class ObjectDoesNotDeriveCorrectInterfaceException : Exception
	{
		public ObjectDoesNotDeriveCorrectInterfaceException(string message)
			: base(message)
		{
		}
	}

	public class RepositoryLoadException : Exception
	{
		public RepositoryLoadException(string message)
			: base(message)
		{
		}
	}

	public class SerializationException : Exception
	{
		public SerializationException(string message)
			: base(message)
		{
		}
	}

	public class StopNotFoundException : Exception
	{
		public StopNotFoundException(string message)
			: base(message)
		{
		}
	}

	public class StreetAmbiguousException : Exception
	{
		public StreetAmbiguousException(string message)
			: base(message)
		{
		}
	}

	public class StreetLinkNotFoundException : Exception
	{
		public StreetLinkNotFoundException(string message)
			: base(message)
		{
		}
	}

	public class StringsNotSupportedException : Exception
	{
		public StringsNotSupportedException(string message)
			: base(message)
		{
		}
	}

	public class TableColumnNameException : Exception
	{
		public TableColumnNameException(string message)
			: base(message)
		{
		}
	}

	public class TemporarilyUnableToComplyException : Exception
	{
		public TemporarilyUnableToComplyException(string message)
			: base(message)
		{
		}
	}

	public class TextDirectionsNotSupportedException : Exception
	{
		public TextDirectionsNotSupportedException(string message)
			: base(message)
		{
		}
	}

	public class TrafficException : Exception
	{
		public TrafficException(string message)
			: base(message)
		{
		}

		public TrafficException(string message, Exception innerException)
			: base(message, innerException)
		{
		}
	}

	public class UnableToDisposeRepositoryException : Exception
	{
		public UnableToDisposeRepositoryException(string message)
			: base(message)
		{
		}
	}

	public class UnavailableOnGeoStreamException : Exception
	{
		public UnavailableOnGeoStreamException(string message)
			: base(message)
		{
		}
	}

	public class UnexpectedArgumentException : Exception
	{
		public UnexpectedArgumentException(string message)
			: base(message)
		{
		}
	}

	public class UnknownJSONTypeException : Exception
	{
		public UnknownJSONTypeException(string message)
			: base(message)
		{
		}
	}

	public class UnsupportedTimeZoneException : Exception
	{
		public UnsupportedTimeZoneException(string message)
			: base(message)
		{
		}
	}

	public class ValueNotFoundException : Exception
	{
		public ValueNotFoundException(string message)
			: base(message)
		{
		}
	}

	public class AddressIsTooLongException : Exception
	{
		/// <summary>
		/// These exceptions take no message; their text is fixed.
		/// </summary>
		public AddressIsTooLongException()
			: base("The address is too long.")
		{
		}
	}

	public class BreakStartEndException : Exception
	{
		public BreakStartEndException()
			: base("A break cannot be the start or the end of a route.")
		{
		}
	}

	public class DirectionsCalculationAbortedException : Exception
	{
		public DirectionsCalculationAbortedException()
			: base("The directions calculation was aborted.")
		{
		}
	}

	public class InvalidFunctionalClassException : Exception
	{
		public InvalidFunctionalClassException()
			: base("The functional class is out of range.")
		{
		}
	}

	public class InvalidLevelNumberException : Exception
	{
		public InvalidLevelNumberException()
			: base("The level number is out of range.")
		{
		}
	}

	public class InvalidProcessingRatioException : Exception
	{
		public InvalidProcessingRatioException()
			: base("The processing ratio is out of range.")
		{
		}
	}

	public class InvalidSpeedCategoryException : Exception
	{
		public InvalidSpeedCategoryException()
			: base("The speed category is out of range.")
		{
		}
	}

	public class NoLocalDataException : Exception
	{
		public NoLocalDataException()
			: base("No local map data is loaded.")
		{
		}
	}

	public class NoOptimalSolutionException : Exception
	{
		public NoOptimalSolutionException()
			: base("No solution satisfies the stops' constraints.")
		{
		}
	}

	public class NoRemoteDataException : Exception
	{
		public NoRemoteDataException()
			: base("No remote map data is available.")
		{
		}
	}

	public class NullRegionException : Exception
	{
		public NullRegionException()
			: base("The region is null.")
		{
		}
	}

	public class OperationOutsideTransactionException : Exception
	{
		public OperationOutsideTransactionException()
			: base("This operation must be done inside a transaction.")
		{
		}
	}

	public class ReentrantTransactionException : Exception
	{
		public ReentrantTransactionException()
			: base("A transaction is already open on this repository.")
		{
		}
	}

	public class RepositoryNotSetException : Exception
	{
		public RepositoryNotSetException()
			: base("No repository is set for this thread.")
		{
		}
	}

	public class RouteBusyException : Exception
	{
		public RouteBusyException()
			: base("The route is being calculated.")
		{
		}
	}

	public class WaypointException : Exception
	{
		public WaypointException()
			: base("A waypoint cannot be used here.")
		{
		}
	}

	public class WaypointStartEndException : Exception
	{
		public WaypointStartEndException()
			: base("A waypoint cannot be the start or the end of a route.")
		{
		}
	}

	public class AsyncException : Exception
	{
		/// <summary>
		/// innerException must not be null: its Message is read while the message is built.
		/// </summary>
		public AsyncException(Exception innerException)
			: base("The asynchronous operation failed: " + innerException.Message, innerException)
		{
		}
	}

	public class RouteNotFoundException : Exception
	{
		/// <summary>
		/// start and end appear in the message through their ToString and are not kept.
		/// </summary>
		public RouteNotFoundException(LatLon start, LatLon end)
			: base(string.Format("No route was found from {0} to {1}.", start, end))
		{
		}
	}

	public class RouteExceedsCostException : Exception
	{
		public RouteExceedsCostException(LatLon start, LatLon end)
			: base(string.Format("The route from {0} to {1} exceeds the cost limit.", start, end))
		{
		}
	}

	/// <summary>The stop (a RouteStop) is given as an object, so this file needs no routing types.</summary>
	public class NoStreetDataException : Exception
	{
		public NoStreetDataException(string message, object stop)
			: base(message)
		{
		}
	}

	public class DuplicateRouteStopException : Exception
	{
		public DuplicateRouteStopException(object stop)
			: base("The stop is already in the route.")
		{
		}

		/// <summary>
		/// Example: stopIndex 3 gives "The stop to be added at index 3 is already in the route.".
		/// </summary>
		public DuplicateRouteStopException(object stop, int stopIndex)
			: base("The stop to be added at index " + stopIndex + " is already in the route.")
		{
		}
	}

	public class InvalidRouteStopWindowException : Exception
	{
		/// <summary>
		/// windowEnd comes before windowStart in the parameters, the same order as in the message.
		/// </summary>
		public InvalidRouteStopWindowException(object stop, DateTime windowEnd, DateTime windowStart)
			: base(string.Format("The stop's time window ends ({0}) before it starts ({1}).", windowEnd, windowStart))
		{
		}
	}

	/// <summary>
	/// Derives from ArgumentOutOfRangeException, so a catch of that or of ArgumentException also
	/// takes it. The base adds the parameter name and actual value to the message.
	/// </summary>
	public class InvalidLoadNumberException : ArgumentOutOfRangeException
	{
		public InvalidLoadNumberException(string paramName, object actualValue, string message)
			: base(paramName, actualValue, message)
		{
		}
	}

	/// <summary>Repositories whose regions overlap cannot be joined in one MultiRepository.</summary>
	public class OverlappingRegionsException : Exception
	{
		/// <summary>
		/// regions must not be null even when globalOverlap is true, because it is always copied.
		/// Regions is a copy, so later changes to the passed sequence do not show.
		/// </summary>
		public OverlappingRegionsException(bool globalOverlap, IEnumerable<string> regions)
			: base(globalOverlap ? "More than one global repository was given." : "Repositories overlap in the regions: " + string.Join(", ", regions))
		{
			GlobalOverlap = globalOverlap;
			Regions = new List<string>(regions);
		}

		public bool GlobalOverlap { get; private set; }
		public IList<string> Regions { get; private set; }
	}

	/// <summary>The native library's version differs from the managed assembly's.</summary>
	public class VersionMismatchException : Exception
	{
		/// <summary>
		/// The message order is managed file, managed version, native file, native version, hence
		/// the format indexes 0, 2, 1, 3.
		/// </summary>
		public VersionMismatchException(string managedFile, string nativeFile, uint managedVersion, uint nativeVersion)
			: base(string.Format("{0} has version {2}, but the native library {1} has version {3}.", managedFile, nativeFile, managedVersion, nativeVersion))
		{
		}
	}

	/// <summary>An exception thrown on the server, passed on to the client.</summary>
	public class ServerException : Exception
	{
		public ServerException(string message, Exception innerException, string source, string remoteStackTrace, string originalExceptionType)
			: base(message, innerException)
		{
			// Source reports where the exception arose on the server rather than here.
			Source = source;
		}
	}
}

namespace Zennetia.GeoBase
{
	/// <summary>A query was made while another query of the same object was running.</summary>
	public class RouteBusyException : Exception
	{
		/// <summary>
		/// A second RouteBusyException exists in Zennetia.GeoBase.Exceptions. Code importing both
		/// namespaces must qualify the name.
		/// </summary>
		public RouteBusyException()
			: base("Another query is running on this object.")
		{
		}
	}

	/// <summary>Stops a search from inside; its own thrower catches it.</summary>
	public class AbortException : System.Exception
	{
		public AbortException()
			: base("The operation was aborted.")
		{
		}
	}
}
