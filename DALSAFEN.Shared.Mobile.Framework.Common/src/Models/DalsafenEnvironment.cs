/*
 * Target environments; values are implicit (0 to 4), so inserting a member renumbers later ones.
 */
namespace DALSAFEN.Shared.Mobile.Framework.Common.Models
{
    public enum DalsafenEnvironment
    {
        Development,
        QA,
        Staging,
        Production,
        Local
    }
}
