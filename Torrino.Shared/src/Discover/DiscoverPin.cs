/*
 * Plain pin value with longitude and latitude, without data-contract attributes.
 */
namespace Torrino.Shared.Discover
{
    public class DiscoverPin
    {
        public double Longitude { get; set; }
        public double Latitude { get; set; }
        public string Pin { get; set; }

    }
}
