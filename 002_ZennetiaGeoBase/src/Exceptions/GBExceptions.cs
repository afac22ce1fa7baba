/*
 * Declares the managed exception types the library raises, each a direct subclass of Exception.
 * Most only pass a caller-supplied message to the base constructor. A few build their own message:
 * the stop-distance, unspecified-fatal and route-cancel exceptions. One carries no message at all.
 * Error.HandleError turns native error codes into many of these types, so a new native code is
 * usually paired with a type here.
 */
using System;
using Zennetia.GeoBase.Internal;
using Zennetia.GeoBase.InternalAPI.Routing.AccessPath;
using Zennetia.GeoBase.Util;

namespace Zennetia.GeoBase.Exceptions
{
	public class InvalidAuxiliaryLayerException : Exception
	{
		public InvalidAuxiliaryLayerException(string message)
			: base(message)
		{
		}
	}

	/// <summary>
	/// HandleError raises this for FailedToDecodePNG.
	/// </summary>
	public class FailedToDecodePNGException : Exception
	{
		public FailedToDecodePNGException(string message)
			: base(message)
		{
		}
	}

	public class InternalRoutingException : Exception
	{
		public InternalRoutingException(string message)
			: base(message)
		{
		}
	}

	public class InvalidCamFileException : Exception
	{
		public InvalidCamFileException(string message)
			: base(message)
		{
		}
	}

	/// <summary>
	/// HandleError sends several file codes into this one type: CouldNotOpenFile, PathNotFound,
	/// InvalidFileName, InsufficientFilePermissions, TemporaryInputOutputOperation and
	/// MaxOpenGBFSFilesExceeded. Callers cannot tell these apart by type alone. FileNotFound maps
	/// to System.IO.FileNotFoundException instead.
	/// </summary>
	public class FileCanNotBeOpenedException : Exception
	{
		public FileCanNotBeOpenedException(string message)
			: base(message)
		{
		}
	}

	public class WriteFailureException : Exception
	{
		public WriteFailureException(string message)
			: base(message)
		{
		}
	}

	public class ReadFailureException : Exception
	{
		public ReadFailureException(string message)
			: base(message)
		{
		}
	}

	public class SeekFailureException : Exception
	{
		public SeekFailureException(string message)
			: base(message)
		{
		}
	}

	public class GetFileSizeFailureException : Exception
	{
		public GetFileSizeFailureException(string message)
			: base(message)
		{
		}
	}

	/// <summary>
	/// HandleError raises this for CorruptData.
	/// </summary>
	public class DataProblemException : Exception
	{
		public DataProblemException(string message)
			: base(message)
		{
		}
	}

	/// <summary>
	/// HandleError raises this for FailedToFindPNGInCache.
	/// </summary>
	public class InternalFailureException : Exception
	{
		public InternalFailureException(string message)
			: base(message)
		{
		}
	}

	public class NoSuchRepositoryException : Exception
	{
		public NoSuchRepositoryException(string message)
			: base(message)
		{
		}
	}
}

namespace Zennetia.GeoBase.Exceptions
{
	public class MapStyleVersionMismatchException : Exception
	{
		public MapStyleVersionMismatchException(string message)
			: base(message)
		{
		}
	}

	public class NotEnoughStopsException : Exception
	{
		public NotEnoughStopsException(string message)
			: base(message)
		{
		}
	}

	public class RouteStopTooFarAwayException : Exception
	{
		/// <summary>
		/// Every other constructor funnels into this one. The parts are joined with ", " between a
		/// fixed lead-in and a fixed explanatory sentence; parts "A" and "B" give "...destination:
		/// A, B. This could happen...". An empty array leaves nothing between the colon and the
		/// period.
		/// </summary>
		public RouteStopTooFarAwayException(string[] stopsTooFarMessages)
			: base(
				"The following stops were too far away from their destination: " + String.Join(", ", stopsTooFarMessages) +
				". This could happen because a selection was specified and your stops were too far from that area, or possibly because you've started a route in the middle of the ocean.")
		{
		}

		/// <summary>
		/// Uses the stop's own text as the single part, with no index.
		/// </summary>
		public RouteStopTooFarAwayException(RouteStop stop)
			: this(new[] { stop.ToString() })
		{
		}

		/// <summary>
		/// Labels the stop with its position: index 2 gives "stop 2 (" followed by the stop's text
		/// and ")".
		/// </summary>
		public RouteStopTooFarAwayException(RouteStop stop, int stopIndex)
			: this(new[] { "stop " + stopIndex + " (" + stop + ")" })
		{
		}

		/// <summary>
		/// Uses the location's text as the single part.
		/// </summary>
		public RouteStopTooFarAwayException(LatLon location)
			: this(new[] { location.ToString() })
		{
		}
	}

	/// <summary>
	/// HandleError uses this for both RoutingOutOfMemory and RouterExceededMemoryLimit.
	/// </summary>
	public class RoutingOutOfMemoryException : Exception
	{
		public RoutingOutOfMemoryException(string message)
			: base(message)
		{
		}
	}

	public class UnspecifiedFatalException : Exception
	{
		/// <summary>
		/// Prefixes the message with the code's text, as "code: message". HandleError's default
		/// branch uses this for any GBError without its own case.
		/// </summary>
		public UnspecifiedFatalException(GBError exceptionCode, string message)
			: base(String.Format("{0}: {1}", exceptionCode, message))
		{
		}
	}

	public class NotInitializedException : Exception
	{
		public NotInitializedException(string message)
			: base(message)
		{
		}
	}

	public class RepositoryCorruptException : Exception
	{
		public RepositoryCorruptException(string message)
			: base(message)
		{
		}
	}

	public class InvalidRepositoryManifestException : Exception
	{
		public InvalidRepositoryManifestException(string message)
			: base(message)
		{
		}
	}

	public class CouldNotMapFileException : Exception
	{
		public CouldNotMapFileException(string message)
			: base(message)
		{
		}
	}

	public class InvalidRepositoryException : Exception
	{
		public InvalidRepositoryException(string message)
			: base(message)
		{
		}
	}

	public class RouteCanceledException : Exception
	{
		/// <summary>
		/// The message is fixed. HandleError throws this for AbortRequested and drops the native
		/// text.
		/// </summary>
		public RouteCanceledException()
			: base("Route canceled by user.")
		{
		}
	}

	public class JournalProcessingOutOfSequence : Exception
	{
		public JournalProcessingOutOfSequence(string message)
			: base(message)
		{
		}
	}

	public class MapTileTooLargeException : Exception
	{
		public MapTileTooLargeException(string message)
			: base(message)
		{
		}
	}

	public class JournalIsCorruptException : Exception
	{
		public JournalIsCorruptException(string message)
			: base(message)
		{
		}
	}

	public class LoadGBJFailedException : Exception
	{
		public LoadGBJFailedException(string message)
			: base(message)
		{
		}
	}

	public class DataQueryCanceledException : Exception
	{
		/// <summary>
		/// Takes no message, so the base Exception's default message applies. HandleError throws
		/// this for DataQueryCanceled without the native text.
		/// </summary>
		public DataQueryCanceledException()
		{
		}
	}

	public class DataQueryLimitReachedException : Exception
	{
		public DataQueryLimitReachedException(string message)
			: base(message)
		{
		}
	}
}
