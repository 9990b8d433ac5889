// Stand-in for the namespace Xamarin.CommunityToolkit.Effects (Xamarin.CommunityToolkit package): files import it, none of its types is used.
namespace Xamarin.CommunityToolkit.Effects
{
    internal static class NamespaceDoc
    {
    }
}
