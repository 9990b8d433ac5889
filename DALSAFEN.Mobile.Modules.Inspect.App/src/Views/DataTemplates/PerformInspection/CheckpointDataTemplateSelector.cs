/*
 * Chooses which view template draws each inspection checkpoint, based on the checkpoint's type.
 * The constructor builds a single lookup from type to template. OnSelectTemplate reads the bound
 * item's type from that lookup and falls back to the unknown-type view.
 */
using System.Collections.Generic;
using DALSAFEN.Mobile.Modules.Inspect.Common.Models.Inspections;
using Xamarin.Forms;

namespace DALSAFEN.Mobile.Modules.Inspect.App.Views.DataTemplates.PerformInspection
{
    internal class CheckpointDataTemplateSelector : DataTemplateSelector
    {
        private readonly DataTemplate _defaultTemplate;
        private readonly IDictionary<ICheckpointType, DataTemplate> _knownDataTemplates;

        public CheckpointDataTemplateSelector()
        {
            // Mileage and numeric checkpoints share this one template instance, so both render
            // with the same number entry view.
            var numericTemplate = new DataTemplate(typeof(NumberCheckpointTemplate));
            _defaultTemplate = new DataTemplate(typeof(UnknownTypeCheckpointTemplate));

            _knownDataTemplates = new Dictionary<ICheckpointType, DataTemplate>
            {
                 {CheckpointType.Checkbox, new DataTemplate(typeof(PassFailCheckpointTemplate))},
                 {CheckpointType.Photo, new DataTemplate(typeof(PhotoCheckpointTemplate))},
                 {CheckpointType.Mileage, numericTemplate},
                 {CheckpointType.Numeric, numericTemplate},
                 {CheckpointType.Alphanumeric, new DataTemplate(typeof(TextBoxCheckpointTemplate))},
                 {CheckpointType.Signature, new DataTemplate(typeof(SignatureCheckpointTemplate))},
                 {CheckpointType.Unknown, _defaultTemplate}
            };
        }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            // Items must implement IInspectionCheckpoint, because any other item makes this cast
            // throw.
            var checkpoint = (IInspectionCheckpoint) item;

            // A type missing from the map gets the same fallback template that
            // CheckpointType.Unknown is mapped to explicitly.
            if (!_knownDataTemplates.TryGetValue(checkpoint.Type, out var datatemplate))
            {
                return _defaultTemplate;
            }

            return datatemplate;
        }
    }
}
