/*
 * Turns the callback-based TDE GetDriver call into a Task of DriversSettings.
 * FetchDriverSettingsAsync stores a TaskCompletionSource and the pending request, and refuses to
 * start while a request is pending. HandleTdeResponse completes that task with the error, a
 * cancellation or the result, then clears both fields so another fetch can begin. Cancel only
 * forwards to the pending request, and the task settles when its response arrives.
 */
using System;
using System.Threading.Tasks;
using LanguageExt;
using Zennetia.Navigation.Comms;
using Zennetia.Navigation.Logging.Extensions;
using static LanguageExt.Prelude;

namespace Zennetia.Navigation.TDE

{
  public class FetchDriverSettingsOperation : IFetchDriverSettingsOperation
  {
	private Option<IManageable> _currentRequest;
	private Option<TaskCompletionSource<DriversSettings>> _taskCompletionSource;

	public void Cancel()
	{
	  _currentRequest.IfSome(r =>
	  {
		LoggingExtensions.Log("Cancelling pending request.");
		r.Cancel();
	  });
	}

	public Task<DriversSettings> FetchDriverSettingsAsync()
	{
	  if (_currentRequest.IsSome)
	  {
		// A second call before the response arrives throws instead of replacing the pending task.
		throw new InvalidOperationException("Do not try to start two settings fetches at the same time.");
	  }

	  var tcs = new TaskCompletionSource<DriversSettings>();
	  // Stored before the request is issued so the response handler can find it.
	  _taskCompletionSource = Some(tcs);
	  
	  var request = CommsLayer.Instance.Tde.GetDriver(HandleTdeResponse);
	  _currentRequest = Some(request);

	  return tcs.Task;
	}
	
	private void HandleTdeResponse(object sender, AsyncCompletedEventArgs<DriversSettings> e)
	{
	  _taskCompletionSource.Match(
		tcs => {
		  LoggingExtensions.Log("Processing response.");

		  if (e.Error != null)
		  {
			LoggingExtensions.LogWarning(e.Error, "Within response.");
			tcs.TrySetException(e.Error);
		  }
		  else if (e.Cancelled)
		  {
			tcs.TrySetCanceled();
		  }
		  else
		  {
			// Reading Result is guarded, so any exception it raises faults the task instead of
			// escaping the callback.
			try
			{
			  var result = e.Result;
			  tcs.TrySetResult(result);
			}
			catch (Exception ex)
			{
			  tcs.TrySetException(ex);
			}
		  }

		  // Clearing both fields lets the next FetchDriverSettingsAsync call proceed.
		  _currentRequest = None;
		  _taskCompletionSource = None;
		},
		() => {
		  // A response arriving with no pending task is only logged.
		  LoggingExtensions.Log("Received an unexpected response.");
		}
	  );
	}
  }
}
