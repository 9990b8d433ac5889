/*
 * Holds one inspection record: who inspected which asset and when, meter readings with the time
 * each was taken, upload status, and the components that make up the form. Every property is kept
 * in the inherited GetValue/SetValue store. The JSON constructor is how Json.NET rebuilds the
 * component tree as concrete bindable types. The history screens work with inspections through
 * IInspection, ordering them by InspectedOn, newest first.
 */
using DALSAFEN.Mobile.Modules.Inspect.Common.Models.Inspections;
using System.Collections.Generic;
using Newtonsoft.Json;
using DALSAFEN.Shared.Mobile.Framework;
using System;
using DALSAFEN.Mobile.Modules.Inspect.Common.Enums;

namespace DALSAFEN.Mobile.Modules.Inspect.App.Models
{
    internal class BindableInspection : NotifyPropertyChangedBase, IInspection
    {
        /// <summary>
        /// Json.NET uses this constructor so the components array becomes BindableComponent
        /// objects; each of those in turn builds its checkpoints through its own JSON constructor.
        /// </summary>
        [JsonConstructor]
        public BindableInspection(List<BindableComponent> components)
        {
            this.Components = components;
        }

        public BindableInspection()
        { }

        public int Id
        {
            get => GetValue<int>();
            set => SetValue(value);
        }

        public int ServerInspectionId
        {
            get => GetValue<int>();
            set => SetValue(value);
        }

        public Guid? MobileInspectionId
        {
            get => GetValue<Guid?>();
            set => SetValue(value);
        }

        public string FormTemplateName
        {
            get => GetValue<string>();
            set => SetValue(value);
        }

        public string Status
        {
            get => GetValue<string>();
            set => SetValue(value);
        }

        public DateTimeOffset InspectedOn
        {
            get => GetValue<DateTimeOffset>();
            set => SetValue(value);
        }

        public string InspectedBy
        {
            get => GetValue<string>();
            set => SetValue(value);
        }

        public int OperatorId
        {
            get => GetValue<int>();
            set => SetValue(value);
        }

        public int AssetId
        {
            get => GetValue<int>();
            set => SetValue(value);
        }

        public Guid? CoreAssetId
        {
            get => GetValue<Guid?>();
            set => SetValue(value);
        }

        public Guid? HoursOfServiceAssetTripId
        {
            get => GetValue<Guid?>();
            set => SetValue(value);
        }

        public string AssetText
        {
            get => GetValue<string>();
            set => SetValue(value);
        }

        public string AssetBranch
        {
            get => GetValue<string>();
            set => SetValue(value);
        }

        /// <summary>
        /// Each meter reading is paired with its own AsOf timestamp. Both halves are nullable and
        /// set independently, so one may be present without the other.
        /// </summary>
        public double? Odometer
        {
            get => GetValue<double?>();
            set => SetValue(value);
        }

        public DateTimeOffset? OdometerReadingAsOf
        {
            get => GetValue<DateTimeOffset?>();
            set => SetValue(value);
        }

        public double? EngineHours
        {
            get => GetValue<double?>();
            set => SetValue(value);
        }

        public DateTimeOffset? EngineHoursReadingAsOf
        {
            get => GetValue<DateTimeOffset?>();
            set => SetValue(value);
        }

        public int FormTemplateId
        {
            get => GetValue<int>();
            set => SetValue(value);
        }

        public string InspectionStage
        {
            get => GetValue<string>();
            set => SetValue(value);
        }

        /// <summary>
        /// HasUploadError and UploadError are separate stored values and nothing in this class sets
        /// one from the other, so code recording an upload failure has to set both.
        /// </summary>
        public bool HasUploadError
        {
            get => GetValue<bool>();
            set => SetValue(value);
        }

        public string UploadError
        {
            get => GetValue<string>();
            set => SetValue(value);
        }

        public IEnumerable<IInspectionComponent> Components
        {
            get => GetValue<IEnumerable<IInspectionComponent>>();
            set => SetValue(value);
        }

        /// <summary>
        /// Nullable, so an inspection may carry no DvirInspectionType at all.
        /// </summary>
        public DvirInspectionType? InspectionType
        {
            get => GetValue<DvirInspectionType?>();
            set => SetValue(value);
        }

        public string TrailerNumber
        {
            get => GetValue<string>();
            set => SetValue(value);
        }
    }
}
