namespace DALSAFEN.Shared.XamarinForms.Controls.Dialog
{
    /// <summary>
    /// Namespace DALSAFEN.Shared.XamarinForms.Controls.Dialog: files of the app import it, none of its types is used.
    /// </summary>
    internal static class NamespaceDoc
    {
    }
}
