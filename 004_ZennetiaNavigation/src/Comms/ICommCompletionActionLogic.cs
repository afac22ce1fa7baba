/*
 * Maps a retry error type to a pair of boolean completion actions.
 */
using System;
using Zennetia.Navigation.Types;

namespace Zennetia.Navigation.Comms
{
    public interface ICommCompletionActionLogic
    {
        Tuple<bool, bool> GetCompletionActions(CommErrorRetryType errorType);
    }
}
