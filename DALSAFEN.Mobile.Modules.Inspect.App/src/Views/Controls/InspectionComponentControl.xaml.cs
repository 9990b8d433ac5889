/*
 * A XAML-backed view that exposes an inspection component through a bindable property, so a page
 * can bind it in either direction.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DALSAFEN.Mobile.Modules.Inspect.Common.Models.Inspections;

namespace DALSAFEN.Mobile.Modules.Inspect.App.Views.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InspectionComponentControl : ContentView
    {
        /// <summary>
        /// Two-way by default, so bindings that give no mode also write changes back to their
        /// source; the value starts as null.
        /// </summary>
        public static readonly BindableProperty InspectionComponentProperty =
            BindableProperty.Create(nameof(InspectionComponent), typeof(IInspectionComponent), typeof(InspectionComponentControl), default(IInspectionComponent), BindingMode.TwoWay);

        public IInspectionComponent InspectionComponent
        {
            // Goes through the bindable property store rather than a field, so bindings and change
            // notifications see every read and write.
            get { return (IInspectionComponent)GetValue(InspectionComponentProperty); }
            set { SetValue(InspectionComponentProperty, value); }
        }

        public InspectionComponentControl()
        {
            InitializeComponent();
        }
    }
}
