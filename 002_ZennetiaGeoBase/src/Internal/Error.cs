/*
 * Translates a status code and UTF-8 message returned by a native call into a managed exception.
 * The message pointer is decoded into a managed string first and then released, except on
 * out-of-memory, so every branch works only with the managed copy. Each known code maps to one
 * exception type, and several codes share a type. Any code not listed ends in
 * UnspecifiedFatalException, which carries the code.
 */
using System;
using Zennetia.GeoBase.Exceptions;
using Zennetia.GeoBase.InternalAPI.Routing.AccessPath;
using Zennetia.GeoBase.Repositories;
using Zennetia.GeoBase.Util;

namespace Zennetia.GeoBase.Internal
{
	internal class Error
	{
		/// <summary>
		/// Turns a native error code into a managed exception and frees the native message. It
		/// returns normally only for None.
		/// </summary>
		internal static void HandleError(GBError error, IntPtr nativeErrorMessage)
		{
			// On success the pointer is neither read nor freed.
			if (error == GBError.None)
			{
				return;
			}

			// Decoded before the free below, since the switch still needs the text after the
			// native buffer is released.
			var managedMessage = StringUtil.UTF8PtrToString(nativeErrorMessage);

			// Freeing the error message from native memory
			// will mostly likely cause a crash if you're out of memory.
			if (error != GBError.OutOfMemory)
			{
				GBInterop.FreeErrorMessage(nativeErrorMessage);
			}

			switch (error)
			{
				// Every case throws, so the method never returns normally for a code other than
				// None.
				case GBError.NoSuchRepository:
					throw new NoSuchRepositoryException(managedMessage);
				case GBError.OutOfMemory:
					throw new OutOfMemoryException(managedMessage);
				case GBError.RoutingMustHaveTwoOrMoreDifferentStops:
					throw new NotEnoughStopsException(managedMessage);
				case GBError.RoutingOutOfMemory:
				case GBError.RouterExceededMemoryLimit:
					throw new RoutingOutOfMemoryException(managedMessage);
				case GBError.CouldNotMapFile:
					throw new CouldNotMapFileException(managedMessage);
				case GBError.NotImplemented:
					throw new NotImplementedException(managedMessage);
				case GBError.InvalidCamFile:
					throw new InvalidCamFileException(managedMessage);
				case GBError.InvalidAuxiliaryLayer:
					throw new InvalidAuxiliaryLayerException(managedMessage);
				case GBError.FailedToDecodePNG:
					throw new FailedToDecodePNGException(managedMessage);
				case GBError.InternalRouteError:
					throw new InternalRoutingException(managedMessage);
				case GBError.CouldNotOpenFile:
					throw new FileCanNotBeOpenedException(managedMessage);
				// The only file code that becomes the standard .NET FileNotFoundException rather
				// than a library type.
				case GBError.FileNotFound:
					throw new System.IO.FileNotFoundException(managedMessage);
				case GBError.PathNotFound:
					throw new FileCanNotBeOpenedException(managedMessage);
				case GBError.InvalidFileName:
					throw new FileCanNotBeOpenedException(managedMessage);
				case GBError.InsufficientFilePermissions:
					throw new FileCanNotBeOpenedException(managedMessage);
				case GBError.TemporaryInputOutputOperation:
					throw new FileCanNotBeOpenedException(managedMessage);
				// Reported as InvalidOperationException, not as a write failure.
				case GBError.WritingNotSupported:
					throw new InvalidOperationException(managedMessage);
				case GBError.WriteFailed:
					throw new WriteFailureException(managedMessage);
				case GBError.ReadFailed:
					throw new ReadFailureException(managedMessage);
				case GBError.SeekFailed:
					throw new SeekFailureException(managedMessage);
				case GBError.GetFileSizeFailed:
					throw new GetFileSizeFailureException(managedMessage);
				case GBError.CorruptData:
					throw new DataProblemException(managedMessage);
				case GBError.FailedToFindPNGInCache:
					throw new InternalFailureException(managedMessage);
				case GBError.MaxOpenGBFSFilesExceeded:
					// The native text is ignored in favour of a fixed message, although it was
					// still freed above.
					throw new FileCanNotBeOpenedException("The max number of concurrently open GBFS files has been exceeded.");
				case GBError.JournalFileTooOld:
					throw new JournalTooOldException(managedMessage);
				case GBError.JournalFileVersionNotEqual:
					throw new JournalVersionUnsupported(managedMessage);
				case GBError.JournalDataSetHashNotEqual:
					throw new JournalDataSetHashNotEqual(managedMessage);
				case GBError.AbortRequested:
					throw new RouteCanceledException();
				case GBError.MapStyleVersionMismatch:
					throw new MapStyleVersionMismatchException(managedMessage);
				case GBError.InvalidRepositoryManifest:
					throw new InvalidRepositoryManifestException(managedMessage);
				case GBError.InvalidAccessPath:
					throw new InvalidAccessPathException(managedMessage);
				case GBError.RouteStopTooFarAway:
					// Wrapped in a one-element array so the native text sits between that
					// exception's fixed lead-in and its explanation.
					throw new RouteStopTooFarAwayException(new[] {managedMessage});
				case GBError.LinkWithIdNotFound:
					throw new LinkWithIdNotFoundException(managedMessage);
				case GBError.DataQueryCanceled:
					// Both this code and AbortRequested above discard the native message.
					throw new DataQueryCanceledException();
				case GBError.DataQueryLimitReached:
					throw new DataQueryLimitReachedException(managedMessage);
				default:
					// Keeps the code visible in the message, as "code: message", for codes that
					// have no dedicated type.
					throw new UnspecifiedFatalException(error, managedMessage);
			}
		}
	}
}
