/*
 * Describes one table column: its header text, cell text as a literal or binding, font, width
 * (Auto unless set), style bindings for odd and even rows, and a tap command binding.
 */
#nullable enable

using Xamarin.Forms;

namespace DALSAFEN.Mobile.Modules.HoursOfService.App.Controls
{
    public class HOSTableControlColumn : BindableObject
    {
        public string? Header { get; set; }

        public object? Text { get; set; }

        public string? FontFamily { get; set; }

        public GridLength Width { get; set; } = GridLength.Auto;

        public BindingBase? LightRowStyle { get; set; }

        public BindingBase? DarkRowStyle { get; set; }

        public BindingBase? TappedCommand { get; set; }
    }
}
