// Stand-in for the namespace Xamarin.CommunityToolkit.Core (Xamarin.CommunityToolkit package): files import it, none of its types is used.
namespace Xamarin.CommunityToolkit.Core
{
    internal static class NamespaceDoc
    {
    }
}
