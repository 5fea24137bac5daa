// Stand-in for Google.GData.Extensions.Location (GData .NET client): a point given as latitude and
// longitude in degrees.
namespace Google.GData.Extensions.Location
{
    public class GeoRssWhere
    {
        public GeoRssWhere(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; }

        public double Longitude { get; }
    }
}
