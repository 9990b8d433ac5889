/*
 * A Xamarin.Forms view that holds an IInspection in a bindable property, so a page can bind an
 * inspection into the control's XAML-defined layout.
 */
using DALSAFEN.Mobile.Modules.Inspect.Common.Models.Inspections;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DALSAFEN.Mobile.Modules.Inspect.App.Views.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InspectionControl : ContentView
    {
        public InspectionControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Bindings to this property are two-way by default, so values set inside the control flow
        /// back to the source; it starts as null.
        /// </summary>
        public static readonly BindableProperty InspectionProperty = BindableProperty.Create(nameof(Inspection), typeof(IInspection), typeof(InspectionControl), default(IInspection), BindingMode.TwoWay);
        public IInspection Inspection
        {
            get { return (IInspection)GetValue(InspectionProperty); }
            set { SetValue(InspectionProperty, value); }
        }
    }
}
