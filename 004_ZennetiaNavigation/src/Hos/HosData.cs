namespace Zennetia.Navigation.Hos
{
    /// <summary>The driver's hours-of-service state as a HOS provider reports it.</summary>
    public class HosData
    {
        public EnumHosStatus Status { get; protected set; }

        /// <summary>False when the provider gave no state.</summary>
        public bool IsAvailable => Status != EnumHosStatus.HosStatusUnknown;
    }
}
