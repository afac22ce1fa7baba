/*
 * Settable gate identified by a Guid, with a LatLon map location.
 */
using System;
using Zennetia.GeoBase;

namespace Zennetia.Sites.Core.Models
{
    public interface IGate
    {
        Guid Id { get; set; }
        LatLon Location { get; set; }
    }
}
