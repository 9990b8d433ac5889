namespace DALSAFEN.Shared.XamarinForms.MVVM
{
    /// <summary>
    /// Namespace DALSAFEN.Shared.XamarinForms.MVVM: files of the app import it, none of its types is used.
    /// </summary>
    internal static class NamespaceDoc
    {
    }
}
