/*
 * HosStatusUnknown is explicitly zero, so default(EnumHosStatus) is unknown; the other members run
 * from 1 to 5.
 */
namespace Zennetia.Navigation.Hos
{
    public enum EnumHosStatus
    {
        HosStatusUnknown = 0,
        HosStatusOffDuty,
        HosStatusOnDutyNotDriving,
        HosStatusDriving,
        HosStatusSleeperBerth,
        HosStatusOffDutyWellSite
    }
}
