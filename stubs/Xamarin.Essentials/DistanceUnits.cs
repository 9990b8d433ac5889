// Stand-in for Xamarin.Essentials.DistanceUnits (the unit Location.CalculateDistance answers in).
namespace Xamarin.Essentials
{
    public enum DistanceUnits
    {
        Kilometers,
        Miles
    }
}
