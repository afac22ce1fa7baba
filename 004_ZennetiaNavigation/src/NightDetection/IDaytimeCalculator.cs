/*
 * Decides whether it is daytime at a given position and moment.
 */
using System;
using Zennetia.GeoBase;

namespace Zennetia.Navigation.NightDetection
{
    public interface IDaytimeCalculator
    {
        bool IsDaytime(LatLon position, DateTime timestamp);
    }
}
