namespace DALSAFEN.Shared.XamarinForms.Common
{
    /// <summary>
    /// Namespace DALSAFEN.Shared.XamarinForms.Common: files of the app import it, none of its types is used.
    /// </summary>
    internal static class NamespaceDoc
    {
    }
}
