/*
 * Cancellation contracts: a canceller can cancel or request return, and a status reports requests.
 */
using Zennetia.GeoBase.Internal;

namespace Zennetia.GeoBase.Concurrency {
    [Unobfuscated]
    [MakeNativeEnum("cancellationtoken_gen.h", "CancellationType", "CancellationType")]
    internal enum CancellationType {
        /// <summary>
        /// Values start at 1, so default(CancellationType), 0, is no named member.
        /// </summary>
        CancelAndThrow = 1,
        ReturnAfterCancel = 2,
    }

    internal interface ICancellable {
        void Cancel();
        void RequestReturn();
    }

    internal interface ICancellationStatus {
        bool IsCancellationRequested {
            get;
        }
    }
}
