using DALSAFEN.Mobile.Modules.HoursOfService.Common.Services;
using Xamarin.Forms;

namespace DALSAFEN.Mobile.Modules.HoursOfService.App.Views
{
    /// <summary>
    /// Title bar content of the HOS pages: the page title over the name of the current vehicle.
    /// The vehicle context is set once by the HOS module's Init.
    /// </summary>
    public class HOS_TitleView : ContentView
    {
        public static IVehicleContextService VehicleContext { get; set; }

        public static readonly BindableProperty TitleTextProperty =
            BindableProperty.Create(nameof(TitleText), typeof(string), typeof(HOS_TitleView));

        public string TitleText
        {
            get => (string)GetValue(TitleTextProperty);
            set => SetValue(TitleTextProperty, value);
        }

        private readonly Label _vehicleLabel;

        public HOS_TitleView()
        {
            var titleLabel = new Label
            {
                FontFamily = "Roboto-Bold",
                FontSize = 18,
                TextColor = Color.White,
                HorizontalTextAlignment = TextAlignment.Center
            };
            titleLabel.SetBinding(Label.TextProperty, new Binding(nameof(TitleText), source: this));

            _vehicleLabel = new Label
            {
                FontSize = 12,
                TextColor = Color.White,
                HorizontalTextAlignment = TextAlignment.Center
            };

            Content = new StackLayout
            {
                Spacing = 0,
                VerticalOptions = LayoutOptions.Center,
                Children = { titleLabel, _vehicleLabel }
            };
        }

        protected override void OnParentSet()
        {
            base.OnParentSet();

            // The vehicle name is read each time the title is placed on a page, and follows later
            // changes while it is shown.
            if (VehicleContext == null)
                return;

            VehicleContext.CurrentVehicleOrTrailerChanged -= VehicleOrTrailerChanged;
            if (Parent != null)
            {
                VehicleContext.CurrentVehicleOrTrailerChanged += VehicleOrTrailerChanged;
                VehicleOrTrailerChanged(VehicleContext.CurrentVehicle, VehicleContext.CurrentTrailer);
            }
        }

        private void VehicleOrTrailerChanged(Common.Models.IMotorCarrierVehicle vehicle, Common.Models.IMotorCarrierAsset trailer)
        {
            Device.BeginInvokeOnMainThread(() => _vehicleLabel.Text = vehicle?.Name);
        }
    }
}
