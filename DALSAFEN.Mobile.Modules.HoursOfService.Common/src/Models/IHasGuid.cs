/*
 * Exposes a single read-only Guid identifier for the implementing object.
 */
using System;

namespace DALSAFEN.Mobile.Modules.HoursOfService.Common.Models
{
    public interface IHasGuid
    {
        Guid Id { get; }
    }
}
