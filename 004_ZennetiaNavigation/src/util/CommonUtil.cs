namespace Zennetia.Navigation.util
{
    public static class CommonUtil
    {
        /// <summary>
        /// Binary units in double: 1536 bytes give 1.5, with no rounding.
        /// </summary>
        public static double ConvertBytesToKilobytes(long bytes) => bytes / 1024.0;
    }
}
