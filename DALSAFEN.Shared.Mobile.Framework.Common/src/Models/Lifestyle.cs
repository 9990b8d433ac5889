/*
 * Container lifetimes; Scoped is 0, Transient 1 and Singleton 2 by implicit numbering.
 */
namespace DALSAFEN.Shared.Mobile.Framework.Common.Models
{
    public enum Lifestyle
    {
        Scoped,
        Transient,
        Singleton
    }
}
