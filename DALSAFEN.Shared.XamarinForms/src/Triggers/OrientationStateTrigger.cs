using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace DALSAFEN.Shared.XamarinForms.Triggers
{
    /// <summary>
    /// Visual state trigger active while the device orientation matches Orientation. Landscape also matches
    /// LandscapeLeft/LandscapeRight and Portrait matches PortraitUp/PortraitDown, as the devices report them.
    /// The orientation is read from Device.Info while the trigger is attached to a visual state.
    /// </summary>
    public class OrientationStateTrigger : StateTriggerBase
    {
        public static readonly BindableProperty OrientationProperty =
            BindableProperty.Create(nameof(Orientation), typeof(DeviceOrientation), typeof(OrientationStateTrigger), DeviceOrientation.Other,
                propertyChanged: (bindable, oldValue, newValue) => ((OrientationStateTrigger)bindable).UpdateState());

        private bool _attached;

        public DeviceOrientation Orientation
        {
            get => (DeviceOrientation)GetValue(OrientationProperty);
            set => SetValue(OrientationProperty, value);
        }

        protected override void OnAttached()
        {
            base.OnAttached();
            _attached = true;
            Device.Info.PropertyChanged += OnDeviceInfoPropertyChanged;
            UpdateState();
        }

        protected override void OnDetached()
        {
            base.OnDetached();
            _attached = false;
            Device.Info.PropertyChanged -= OnDeviceInfoPropertyChanged;
        }

        private void OnDeviceInfoPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(DeviceInfo.CurrentOrientation))
                UpdateState();
        }

        private void UpdateState()
        {
            if (_attached)
                SetActive(Simplify(Device.Info.CurrentOrientation) == Simplify(Orientation));
        }

        private static DeviceOrientation Simplify(DeviceOrientation orientation)
        {
            if (orientation.IsLandscape())
                return DeviceOrientation.Landscape;
            if (orientation.IsPortrait())
                return DeviceOrientation.Portrait;
            return orientation;
        }
    }
}
