/*
 * Holds a settable action that receives the object itself when it completes.
 */
using System;

namespace DALSAFEN.Shared.Mobile.Framework.Common.ViewModels
{
    public interface IRedirectOnComplete
    {
        Action<IRedirectOnComplete> OverrideOnComplete { get; set; }
    }
}
