/*
 * Holds the module's shared, mutable selection state: the asset, form template, inspection type,
 * trailer, trip and active inspection. It is registered as a singleton, so every screen reads and
 * writes the same values.
 */
using DALSAFEN.Mobile.Modules.Inspect.Common.Enums;
using DALSAFEN.Mobile.Modules.Inspect.Common.Models.Assets;
using DALSAFEN.Mobile.Modules.Inspect.Common.Models.FormTemplates;
using DALSAFEN.Mobile.Modules.Inspect.Common.Models.Inspections;
using DALSAFEN.Mobile.Modules.Inspect.Common.Services;
using System;

namespace DALSAFEN.Mobile.Modules.Inspect.Business.Services
{
    public class InspectContextAccessor : IInspectContextAccessor
    {
        private IAsset _selectedAsset = null;

        public IAsset SelectedAsset
        {
            get { return _selectedAsset; }
            // Any assignment, even of the same asset again, clears the trailer number and trip id
            // that were tied to the previous selection.
            set { _selectedAsset = value; TrailerNumber = null; HoursOfServiceAssetTripId = null; }
        }
        public IFormTemplate SelectedFormTemplate { get; set; }

        public DvirInspectionType? InspectionType { get; set; }

        public string TrailerNumber { get; set; }

        public Guid? HoursOfServiceAssetTripId { get; set; }

        public bool InspectionComplete { get; set; }

        private IInspection _activeInspection = null;
        
        public event EventHandler<IInspection> ActiveInspectionChanged;

        public IInspection ActiveInspection
        {
            get { return _activeInspection; }
            set
            {
                // Comparing through object checks references and ignores any overloaded equality.
                // The event fires only when a different instance, or null, is assigned, and it
                // passes the new value.
                if ((object)(ActiveInspection) != (object)(value))
                {
                    _activeInspection = value;
                    ActiveInspectionChanged?.Invoke(this, ActiveInspection);
                }
            }
        }
    }
}
