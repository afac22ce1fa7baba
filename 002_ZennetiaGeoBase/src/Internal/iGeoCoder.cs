

/*
 * Country-specific parser contract: Parse fills query and match arrays by reference and
 * CreateAddress turns one query record into a result; separate setters install predicates that
 * accept or reject a city, postcode or state string.
 */
namespace Zennetia.GeoBase.Internal
{
    public interface IGeoCoder
    {
        Country Country { get; }

        void Parse( string address, ref gb_geocode_addr[] search, ref StreetAddressMatch[] searchMatch );
        GeocodeAddress CreateAddress( gb_geocode_addr address );
    }

    public interface IFieldValidationDelegateProvider
    {
        void setCityIsValidDelegate(FieldValidationProvider func);
    void setPostcodeIsValidDelegate(FieldValidationProvider func);
    void setStateIsValidDelegate(FieldValidationProvider func);
    }

    public delegate bool FieldValidationProvider(string fieldcontent);
}
