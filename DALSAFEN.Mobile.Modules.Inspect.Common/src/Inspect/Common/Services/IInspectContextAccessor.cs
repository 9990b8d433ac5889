/*
 * Shared accessor for the current inspection flow: the selected asset and template, the active
 * inspection, the DVIR type, the trailer number, the trip id and a completion flag.
 * ActiveInspectionChanged notifies listeners when the active inspection changes.
 */
using System;
using DALSAFEN.Mobile.Modules.Inspect.Common.Enums;
using DALSAFEN.Mobile.Modules.Inspect.Common.Models;
using DALSAFEN.Mobile.Modules.Inspect.Common.Models.Assets;
using DALSAFEN.Mobile.Modules.Inspect.Common.Models.FormTemplates;
using DALSAFEN.Mobile.Modules.Inspect.Common.Models.Inspections;

namespace DALSAFEN.Mobile.Modules.Inspect.Common.Services
{
    public interface IInspectContextAccessor
    {
        /// <summary>
        /// The event argument carries the new active inspection.
        /// </summary>
        event EventHandler<IInspection> ActiveInspectionChanged;

        IAsset SelectedAsset { get; set; }

        IFormTemplate SelectedFormTemplate { get; set; }

        IInspection ActiveInspection { get; set; }

        DvirInspectionType? InspectionType { get; set; }

        string TrailerNumber { get; set; }

        Guid? HoursOfServiceAssetTripId { get; set; }

        /// <summary>
        /// Marks whether the current inspection has been completed.
        /// </summary>
        bool InspectionComplete { get; set; }

    }
}
