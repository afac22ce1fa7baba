/*
 * Holds a Key, a CountUsed tally and a UsedBy string, defaulting to empty strings and zero.
 */
namespace Zennetia.Navigation.Data
{
    public class DataRefInfo
    {
        public string Key { get; set; }

        public int CountUsed { get; set; }

        public string UsedBy { get; set; }

        public DataRefInfo()
        {
            Key = string.Empty;
            CountUsed = 0;
            UsedBy = string.Empty;
        }
    }
}
