/*
 * Handles a SimpleDownloadFile by posting one SimpleDownloadFileCompleted per listed pair. An
 * existing non-empty file completes at once. Otherwise the file is fetched asynchronously with
 * WebClient when DownloadIfNecessary is set, or reported as an error when it is not. A shared
 * counter of outstanding pairs is decremented on every outcome, so the reply whose decrement
 * leaves it at zero carries EndOfStream. An empty list posts no reply at all.
 */
using System;
using System.IO;
using System.Net;
using System.Threading;
using LanguageExt;
using Zennetia.Navigation.Data;
using Zennetia.Navigation.DataDownloader.Event;
using Zennetia.Navigation.Event;
using Zennetia.Navigation.Logging;
using static LanguageExt.Prelude;

namespace Zennetia.Navigation.DataDownloader
{
  public class SimpleFileDownloader
  {
	private readonly IEventBus _eventBus;

	public SimpleFileDownloader(IEventBus eventBus)
	{
	  _eventBus = eventBus;
	}

	[Handle]
	public void Handle(SimpleDownloadFile evt)
	{
	  // Captured by every lambda below and changed only through Interlocked, because download
	  // callbacks can run on other threads.
	  var remainingStreams = evt.Files.Count;

	  evt.Files.ForEach(fileTuple =>
		{
		  try
		  {
			// A zero-length file counts as missing, so it is fetched again or reported.
			if (File.Exists(fileTuple.destPath) && new FileInfo(fileTuple.destPath).Length > 0)
			{
			  Interlocked.Decrement(ref remainingStreams);

			  _eventBus.Post(new SimpleDownloadFileCompleted(None, evt, remainingStreams == 0, fileTuple.uri, fileTuple.destPath));
			  return;
			}

			if (evt.DownloadIfNecessary)
			{
			  // Creates the parent folder so WebClient can write the destination path.
			  Directory.CreateDirectory(Path.GetDirectoryName(fileTuple.destPath));
			  Logger.Log($"Downloading {fileTuple.uri}");
			  using (var client = new WebClient())
			  {
				client.DownloadFileCompleted += (sender, e) =>
				{
				  // UserState is the tuple passed as the third argument of DownloadFileAsync,
				  // which tells the callback which pair finished.
				  var userState = ((Uri uri, string destPath))e.UserState;
				  Interlocked.Decrement(ref remainingStreams);

				  if (e.Error != null)
				  {
					_eventBus.Post(new SimpleDownloadFileCompleted(e.Error, evt, remainingStreams == 0, userState.uri, userState.destPath));
					return;
				  }

				  Logger.Log($"Done downloading: {userState}");

				  _eventBus.Post(new SimpleDownloadFileCompleted(None, evt, remainingStreams == 0, userState.uri, userState.destPath));
				};
				// Returns right after starting the download. This pair's decrement and reply come
				// later, from the completion handler.
				client.DownloadFileAsync(fileTuple.uri, fileTuple.destPath, fileTuple);
			  }
			  return;
			}

			Interlocked.Decrement(ref remainingStreams);

			_eventBus.Post(new SimpleDownloadFileCompleted(new Exception("File does not exist and downloading is disabled: " + fileTuple.destPath), evt, remainingStreams == 0, fileTuple.uri, fileTuple.destPath));
		  }
		  catch (Exception exception)
		  {
			// Any synchronous failure, such as a bad path, still uses up one count, so the counter
			// can reach zero.
			Interlocked.Decrement(ref remainingStreams);
			_eventBus.Post(new SimpleDownloadFileCompleted(exception, evt, remainingStreams == 0, fileTuple.uri, fileTuple.destPath));
		  }
		}
	  );
	}
  }
}
