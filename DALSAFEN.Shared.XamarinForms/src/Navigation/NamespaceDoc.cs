namespace DALSAFEN.Shared.XamarinForms.Navigation
{
    /// <summary>
    /// Namespace DALSAFEN.Shared.XamarinForms.Navigation: files of the app import it, none of its types is used.
    /// </summary>
    internal static class NamespaceDoc
    {
    }
}
