/*
 * Builds a fresh, unsaved inspection from a form template for a given user by copying template
 * data into private in-memory model classes. CreateNewInspection fills the inspection-level fields
 * from the template, the user and the asset currently selected in the injected context. It then
 * walks each template component and turns each of its checkpoints into a checkpoint object, whose
 * constructor recursively copies any dependent child checkpoints. Answer fields such as Value and
 * IsFailed start unset, and Status is recomputed from the checkpoints on every read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DALSAFEN.Mobile.Modules.Inspect.Common;
using DALSAFEN.Mobile.Modules.Inspect.Common.Enums;
using DALSAFEN.Mobile.Modules.Inspect.Common.Models.FormTemplates;
using DALSAFEN.Mobile.Modules.Inspect.Common.Models.Inspections;
using DALSAFEN.Mobile.Modules.Inspect.Common.Services;
using DALSAFEN.Mobile.Modules.Inspect.Common.Services.Inspections;
using DALSAFEN.Shared.Mobile.Framework.Common.Models.Users;

namespace DALSAFEN.Mobile.Modules.Inspect.Business.Services.Inspections
{
    internal class InspectionFactory : IInspectionFactory
    {
        private readonly IInspectContextAccessor _contextAccessor;

        public InspectionFactory(IInspectContextAccessor contextAccessor)
        {
            _contextAccessor = contextAccessor;
        }

        public IInspection CreateNewInspection(IFormTemplate selectedTemplate, IUser user)
        {
            // Asset fields come from the context's selected asset at the moment of the call. With
            // no asset selected, the inspection gets AssetId 0 and empty asset text and branch
            // rather than null. Id, odometer, engine hours and the other unlisted fields keep
            // their defaults.
            var result = new FactoryInspection
            {
                FormTemplateName = selectedTemplate.Name,
                InspectedOn = DateTimeOffset.Now,
                InspectedBy = user.Name,
                OperatorId = user.Id,
                AssetId = _contextAccessor.SelectedAsset?.Id ?? 0,
                AssetText = _contextAccessor.SelectedAsset?.Name ?? string.Empty,
                AssetBranch = _contextAccessor.SelectedAsset?.BranchText ?? string.Empty,
                FormTemplateId = selectedTemplate.Id,
            };

            // Components and checkpoints are gathered into concrete lists, so changes made to
            // these objects later survive repeated enumeration.
            var components = new List<IInspectionComponent>();

            foreach (var cp in selectedTemplate.Components)
            {
                var component = new FactoryInspectionComponent
                {
                    Name = cp.Name,
                    IconId = cp.IconId,
                    IconUrl = cp.IconUrl,
                    SortOrder = cp.SortOrder,
                    FormTemplateComponentId = cp.Id,
                    MechanicSignatureUrl = cp.MechanicSignatureUrl
                };

                var checkpoints = new List<IInspectionCheckpointWithDependencies>();

                foreach (var templateCheckpoint in cp.Checkpoints)
                {
                    var checkpoint = new FactoryInspectionCheckpoint(templateCheckpoint);
                    checkpoints.Add(checkpoint);
                }

                component.Checkpoints = checkpoints;
                components.Add(component);
            }

            result.Components = components;


            return result;
        }


        private class FactoryInspection : IInspection
        {
            public int Id { get; set; }

            /// <summary>
            /// Has no setter, so a factory-made inspection always reports ServerInspectionId 0.
            /// </summary>
            public int ServerInspectionId { get; }

            public string FormTemplateName { get; set; }

            /// <summary>
            /// The inspection is "Failed" if any top-level checkpoint of any component has IsFailed
            /// true. Null counts as not failed, and dependency checkpoints are not looked at.
            /// Example: IsFailed values null, false and true give "Failed"; null and false give
            /// "Passed", as does an inspection with no components.
            /// </summary>
            public string Status => Components.Any(comp => comp.Checkpoints.Any(chkpt => chkpt.IsFailed.GetValueOrDefault())) ? "Failed" : "Passed";

            public DateTimeOffset InspectedOn { get;  set; }

            public string InspectedBy { get;  set; }
           
            public int OperatorId { get;  set; }

            public int AssetId { get; set; }

            public Guid? CoreAssetId { get; set; }

            public Guid? HoursOfServiceAssetTripId { get; set; }

            public string AssetText { get; set; }


            public string AssetBranch { get; set; }


            public double? Odometer { get; set; }

            public DateTimeOffset? OdometerReadingAsOf { get; set; }

            public double? EngineHours { get; set; }

            public DateTimeOffset? EngineHoursReadingAsOf { get; set; }

            public bool HasUploadError { get; set; }

            public string UploadError { get; set; }

            public IEnumerable<IInspectionComponent> Components { get; set; } = new List<FactoryInspectionComponent>();

            public int FormTemplateId { get; set; }

            public string InspectionStage { get; set; }

            /// <summary>
            /// Each new inspection gets its own random identifier when it is constructed, before
            /// any server id exists.
            /// </summary>
            public Guid? MobileInspectionId { get; set; } = Guid.NewGuid();

            public DvirInspectionType? InspectionType { get; set; }

            public string TrailerNumber { get; set; }
        }

        private class FactoryInspectionComponent : IInspectionComponent
        {
            public int Id { get; set; }

            public int ServerComponentId { get; set; }

            public Guid? ExternalGuid { get; set; }

            public string Name { get; set; }

            public int IconId { get; set; }

            public string IconUrl { get; set; }

            public bool IsFailed { get; set; }

            public int SortOrder { get; set; }

            public IEnumerable<IInspectionCheckpointWithDependencies> Checkpoints { get; set; }

            public int FormTemplateComponentId { get;  set; }

            public string MechanicSignatureUrl { get; set; }

            public IIssueWithActivity IssueWithActivity { get; set; }
        }

        private class FactoryInspectionCheckpoint : IInspectionCheckpointWithDependencies
        {
            public int Id { get; set; }

            public Guid? ExternalGuid { get; set; }

            public Guid? ParentExternalGuid { get; set; }

            public string Prompt { get; set; }

            public string Value { get; set; }

            public int TypeId { get; set; }

            /// <summary>
            /// Resolved from TypeId on every read, so changing TypeId changes Type.
            /// </summary>
            public ICheckpointType Type => CheckpointType.FromTypeId(TypeId);

            public bool? IsFailed { get; set; }

            public int SortOrder { get; set; }

            public string LocalImageFile { get; set; }

            /// <summary>
            /// A newly created checkpoint has no uploaded image, so the server URL is always null
            /// and the upload flag always false.
            /// </summary>
            public string ServerImageUrl => null;

            public bool IsImageUploaded => false;

            public bool IsRequired { get; set; }

            public long FormTemplateComponentCheckpointId { get; set; }

            public bool ShouldAlertOnFailure { get; set; }

            public bool IsCritical { get; set; }

            public string StatusText { get; set; }

            public string DependencyResponse { get; set; }

            public IEnumerable<IInspectionCheckpoint> Dependencies { get; set; }

            public IIssueWithActivity IssueWithActivity { get; set; }

            /// <summary>
            /// Delegates to the shared helper and passes the whole checkpoint.
            /// </summary>
            public bool IsDependencyResponseSelected()
            {
                return InspectHelpers.IsDependencyResponseSelected(this);
            }

            /// <summary>
            /// The template's Id becomes FormTemplateComponentCheckpointId, and the checkpoint's
            /// own Id is left 0. Answer fields such as Value, IsFailed and LocalImageFile stay
            /// null.
            /// </summary>
            public FactoryInspectionCheckpoint(IFormTemplateCheckpoint templateCheckpoint)
            {
                FormTemplateComponentCheckpointId = templateCheckpoint.Id;
                TypeId = templateCheckpoint.TypeId;
                Prompt = templateCheckpoint.Prompt;
                SortOrder = templateCheckpoint.SortOrder;
                IsRequired = templateCheckpoint.IsRequired;
                ShouldAlertOnFailure = templateCheckpoint.ShouldAlertOnFailure;
                IsCritical = templateCheckpoint.IsCritical;

                // Only templates that implement the dependency interface get a DependencyResponse
                // and child checkpoints; for others, both stay null. Children are built with this
                // same constructor, so nested dependencies of any depth are copied.
                if (templateCheckpoint is IFormTemplateCheckpointWithDependencies vdcp)
                {
                    DependencyResponse = vdcp.DependencyResponse;
                    // Child checkpoints are built once, so values set on them are kept across
                    // enumerations. A null source leaves Dependencies null.
                    Dependencies = vdcp.Dependencies?.Select(childCheckpoint => new FactoryInspectionCheckpoint(childCheckpoint)).ToList();
                }
            }
        }
    }
}
