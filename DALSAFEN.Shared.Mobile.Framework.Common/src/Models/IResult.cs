/*
 * Generic outcome: a success flag, a list of error messages, and an untyped return value.
 */
using System.Collections.Generic;

namespace DALSAFEN.Shared.Mobile.Framework.Common.Models
{
    public interface IResult
    {
        bool IsSuccessful { get; }
        IEnumerable<string> Errors { get; }

        object ReturnValue { get; }
    }
}
