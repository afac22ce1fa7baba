/*
 * Request asking SimpleFileDownloader to make each listed URI available at its destination path.
 * It can be built from one pair or from a prepared list. State is carried through unchanged, and
 * RequestId gives each instance a fresh identifier. The handler answers with one
 * SimpleDownloadFileCompleted per pair.
 */
using System;
using System.Collections.Immutable;
using Zennetia.Navigation.Event;
using Zennetia.Navigation.Util;

namespace Zennetia.Navigation.DataDownloader.Event
{
  public class SimpleDownloadFile: EventBusRequest
  {
	public Guid RequestId { get; } = Guid.NewGuid();
	
	public readonly object State;
	/// <summary>
	/// Source and destination path.
	/// </summary>
	public ImmutableList<(Uri uri, string destPath)> Files;
	/// <summary>
	/// When false, files that already exist and are non-empty still complete normally, but missing
	/// or empty ones complete with an error instead of being fetched.
	/// </summary>
	public readonly bool DownloadIfNecessary;

	public SimpleDownloadFile(Uri uri, string destPath, object state, bool downloadIfNecessary)
	{
	  Files = ImmutableList.Create((uri, destPath));
	  State = state;
	  DownloadIfNecessary = downloadIfNecessary;
	}

	public SimpleDownloadFile(ImmutableList<(Uri uri, string destPath)> files, object state, bool downloadIfNecessary)
	{
	  Files = files;
	  State = state;
	  DownloadIfNecessary = downloadIfNecessary;
	}
	
	public override string ToString()
	{
	  return $"[SimpleDownloadFile: Files={Files.Dump()}]";
	}
  }
	
}
