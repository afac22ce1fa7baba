/*
 * Read-only view of a postal address: a label, raw text, separate parts from number to county, and
 * a nullable Country.
 */
using Zennetia.GeoBase;

namespace Zennetia.Sites.Core.Models
{
    public interface IAddress
    {
        string Label { get; }
        string Raw { get; }

        string Number { get; }
        string Unit { get; }

        string Street { get; }
        string City { get; }
        string Region { get; }
        string PostCode { get; }
        Country? Country { get; }

        string County { get; }
    }
}
