using System;

namespace Zennetia.Navigation.Guidance
{
    /// <summary>
    /// Decides whether a token update may be requested now, and when the next attempt falls due.
    /// </summary>
    public interface IGeostreamTokenRefreshCooldown
    {
        bool CanRequestTokenUpdate();

        DateTime GetNextCreationAttemptTimeUtc();

        bool HasTimeExpired(DateTime nextAttemptTime);
    }
}
