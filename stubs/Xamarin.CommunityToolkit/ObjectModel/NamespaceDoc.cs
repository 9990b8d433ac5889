// Stand-in for the namespace Xamarin.CommunityToolkit.ObjectModel (Xamarin.CommunityToolkit package): files import it, none of its types is used.
namespace Xamarin.CommunityToolkit.ObjectModel
{
    internal static class NamespaceDoc
    {
    }
}
