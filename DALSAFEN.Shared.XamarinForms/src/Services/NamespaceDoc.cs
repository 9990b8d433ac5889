namespace DALSAFEN.Shared.XamarinForms.Services
{
    /// <summary>
    /// Namespace DALSAFEN.Shared.XamarinForms.Services: files of the app import it, none of its types is used.
    /// </summary>
    internal static class NamespaceDoc
    {
    }
}
