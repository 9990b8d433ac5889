/*
 * Xamarin.Forms content view with compiled XAML that exposes one bindable inspection checkpoint,
 * null by default.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DALSAFEN.Mobile.Modules.Inspect.App.ViewModels;
using DALSAFEN.Mobile.Modules.Inspect.App.Views.ValueConverters;
using DALSAFEN.Mobile.Modules.Inspect.Common.Models.Inspections;

namespace DALSAFEN.Mobile.Modules.Inspect.App.Views.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InspectionCheckpointControl : ContentView
    {
        /// <summary>
        /// Registered as "Checkpoint" so XAML bindings find it; OneWay pushes source changes into
        /// the control but not back.
        /// </summary>
        public static BindableProperty CheckpointProperty = 
            BindableProperty.Create("Checkpoint", typeof(IInspectionCheckpoint), typeof(InspectionCheckpointControl), null, defaultBindingMode: BindingMode.OneWay);
        public IInspectionCheckpoint Checkpoint
        {
            get { return (IInspectionCheckpoint)GetValue(CheckpointProperty); }
            set { SetValue(CheckpointProperty, value); }
        }

        public InspectionCheckpointControl()
        {
            // Builds the compiled XAML tree; named children exist only after this call.
            InitializeComponent();
        }
        
    }
}
