/*
 * Chooses a row highlight color for a log entry by checking whether it appears among the edit-logs
 * view model's added or deleted entries. The view model is reached through the BindableObject
 * passed as the converter parameter, so the binding has to supply that element as
 * ConverterParameter.
 */
using System;
using System.Globalization;
using System.Linq;
using DALSAFEN.Mobile.Modules.HoursOfService.App.ViewModels.Tabs;
using DALSAFEN.Shared.Mobile.Framework.Extensions;
using DALSAFEN.Shared.HoursOfService.Common.Models;
using Xamarin.Forms;

namespace DALSAFEN.Mobile.Modules.HoursOfService.App.ValueConverters
{
    public class IsNonSubmittedEntryToColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // All three pattern checks must match. A missing parameter, or a binding context of
            // another type, falls through to Transparent.
            if (value is IDriverLogEntry entry
                && parameter is BindableObject boundObject
                && boundObject.BindingContext is BaseEditLogsTabViewModel editLogViewModel)
            {
                // Entries are matched by EntryId, and the added check runs first, so an entry
                // found in both collections gets the added color. Each lookup passes its own
                // fallback color as the second argument.
                if (editLogViewModel.AddedEntries.Any(n => n.EntryId == entry.EntryId))
                    return Application.Current.GetResource<Color>("HOS_Color_Highlight", Color.Green);
                if (editLogViewModel.DeletedEntries.Any(n => n.EntryId == entry.EntryId))
                    return Application.Current.GetResource<Color>("HOS_DeletedEntry_Color", Color.Red);
            }
            return Color.Transparent;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
