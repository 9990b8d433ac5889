// Stand-in for the namespace Rg.Plugins.Popup.Extensions (Rg.Plugins.Popup package): files import it, none of its types is used.
namespace Rg.Plugins.Popup.Extensions
{
    internal static class NamespaceDoc
    {
    }
}
