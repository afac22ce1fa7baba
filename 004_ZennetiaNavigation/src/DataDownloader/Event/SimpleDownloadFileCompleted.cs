/*
 * Reply posted by SimpleFileDownloader for a single file of a SimpleDownloadFile request. Error is
 * None on success. Uri and File name the pair. EndOfStream is true when the downloader's remaining
 * counter read zero after its decrement.
 */
using System;
using LanguageExt;
using Zennetia.Navigation.Event;

namespace Zennetia.Navigation.DataDownloader.Event
{
  public class SimpleDownloadFileCompleted : IEventBusReply
  {
	public readonly Option<Exception> Error;
	public readonly SimpleDownloadFile DownloadRequest;
	public readonly Uri Uri;
	public readonly string File;

	public EventBusRequest Request => DownloadRequest;

	public bool EndOfStream { get; }

	public SimpleDownloadFileCompleted(Option<Exception> error, SimpleDownloadFile downloadRequest, bool endOfStream, Uri uri, string file)
	{
	  Error = error;
	  DownloadRequest = downloadRequest;
	  EndOfStream = endOfStream;
	  Uri = uri;
	  File = file;
	}
  }
}
