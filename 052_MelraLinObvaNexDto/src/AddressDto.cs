/*
 * Holds one postal address with optional coordinates as a plain settable data carrier. Callers
 * either fill properties after using the empty constructor, or pass every value at once to the
 * full constructor.
 */
namespace MelraLin.ObvaNex.Dto
{
    public class AddressDto
    {
        public int Id { get; set; }
        public string Type { get; set; }
        public string Line1 { get; set; }
        public string Line2 { get; set; }
        public string Line3 { get; set; }
        public string CityTownLocality { get; set; }
        public string ZipOrPostCode { get; set; }
        public string StateProvinceCounty { get; set; }
        public string CountryIsoCode2 { get; set; }
        /// <summary>
        /// Latitude and Longitude are nullable decimals, so an address without coordinates keeps
        /// both null rather than zero.
        /// </summary>
        public decimal? Latitude { get; set; }
        public decimal? Longitude { get; set; }
        /// <summary>
        /// Country has no constructor parameter, so it stays null unless assigned after
        /// construction.
        /// </summary>
        public string Country { get; set; }
        public bool IsPrimary { get; set; }

        public AddressDto()
        {
        }

        /// <summary>
        /// isPrimary defaults to false, so omitting it yields a non-primary address.
        /// </summary>
        public AddressDto(
            int id,
            string type,
            string line1,
            string line2,
            string line3,
            string cityTownLocality,
            string zipOrPostCode,
            string stateProvinceCounty,
            string countryIsoCode2,
            decimal? latitude,
            decimal? longitude,
            bool isPrimary = false)
        {
            Id = id;
            Type = type;
            Line1 = line1;
            Line2 = line2;
            Line3 = line3;
            CityTownLocality = cityTownLocality;
            ZipOrPostCode = zipOrPostCode;
            StateProvinceCounty = stateProvinceCounty;
            CountryIsoCode2 = countryIsoCode2;
            Latitude = latitude;
            Longitude = longitude;
            IsPrimary = isPrimary;
        }
    }
}
