// Stand-in for the namespace Xamarin.CommunityToolkit.Extensions (Xamarin.CommunityToolkit package): files import it, none of its types is used.
namespace Xamarin.CommunityToolkit.Extensions
{
    internal static class NamespaceDoc
    {
    }
}
