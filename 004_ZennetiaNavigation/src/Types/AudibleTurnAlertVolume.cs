namespace Zennetia.Navigation.Types
{
    /// <summary>
    /// How loud the tone before a turn sounds.
    /// </summary>
    public enum AudibleTurnAlertVolume
    {
        Low,
        Medium,
        High,
    }
}
