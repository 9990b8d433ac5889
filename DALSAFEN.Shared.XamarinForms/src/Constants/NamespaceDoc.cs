namespace DALSAFEN.Shared.XamarinForms.Constants
{
    /// <summary>
    /// Namespace DALSAFEN.Shared.XamarinForms.Constants: files of the app import it, none of its types is used.
    /// </summary>
    internal static class NamespaceDoc
    {
    }
}
