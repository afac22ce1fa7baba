/*
 * Returns a random retry factor from 0.70 to 1.29 in steps of 0.01, since Next excludes its upper
 * bound of 130.
 */
using System;

namespace Zennetia.Navigation.Util
{
    public static class RetryRandomizer
    {
        public static double RandomizeRetryPercentage()
        {
            return __random.Next(70, 130) / 100.0;
        }

        private static readonly Random __random = new Random();
    }
}
