/*
 * Holds one inspection checkpoint, with every settable property kept in the store inherited from
 * NotifyPropertyChangedBase through GetValue and SetValue rather than in fields of its own. Type
 * is the one property that is computed rather than stored, and it is rebuilt from TypeId on each
 * read. Because the class implements IInspectionCheckpoint, the states and shared services can
 * work with it through that interface.
 */
using System;
using DALSAFEN.Mobile.Modules.Inspect.Common.Models.Inspections;
using DALSAFEN.Shared.Mobile.Framework;

namespace DALSAFEN.Mobile.Modules.Inspect.App.Models
{
    internal class BindableCheckPoint : NotifyPropertyChangedBase, IInspectionCheckpoint
    {

        public int Id
        {
            get => GetValue<int>();
            set => SetValue(value);
        }

        public Guid? ExternalGuid
        {
            get => GetValue<Guid?>();
            set => SetValue(value);
        }

        public Guid? ParentExternalGuid
        {
            get => GetValue<Guid?>();
            set => SetValue(value);
        }

        public string Prompt
        {
            get => GetValue<string>();
            set => SetValue(value);
        }

        public string Value
        {
            get => GetValue<string>();
            set => SetValue(value);
        }

        public int TypeId
        {
            get => GetValue<int>();
            set => SetValue(value);
        }

        /// <summary>
        /// Not stored: each read calls CheckpointType.FromTypeId with the current TypeId, so
        /// changing TypeId is the only way to change Type. ViewInspectionImageState tests
        /// Type.IsImageType on this value.
        /// </summary>
        public ICheckpointType Type => CheckpointType.FromTypeId(TypeId);

        /// <summary>
        /// Nullable, so a checkpoint can hold true, false or no result at all, unlike the plain
        /// bool IsFailed on BindableComponent.
        /// </summary>
        public bool? IsFailed
        {
            get => GetValue<bool?>();
            set => SetValue(value);
        }

        public int SortOrder
        {
            get => GetValue<int>();
            set => SetValue(value);
        }

        public string LocalImageFile
        {
            get => GetValue<string>();
            set => SetValue(value);
        }

        public string ServerImageUrl
        {
            get => GetValue<string>();
            set => SetValue(value);
        }

        public bool IsImageUploaded
        {
            get => GetValue<bool>();
            set => SetValue(value);
        }

        public bool IsRequired
        {
            get => GetValue<bool>();
            set => SetValue(value);
        }

        public long FormTemplateComponentCheckpointId
        {
            get => GetValue<long>();
            set => SetValue(value);
        }

        public bool ShouldAlertOnFailure
        {
            get => GetValue<bool>();
            set => SetValue(value);
        }
        public bool IsCritical
        {
            get => GetValue<bool>();
            set => SetValue(value);
        }

        public string StatusText
        {
            get => GetValue<string>();
            set => SetValue(value);
        }

        public IIssueWithActivity? IssueWithActivity
        {
            get => GetValue<IIssueWithActivity?>();
            set => SetValue(value);
        }
    }
}
