/*
 * Highlights the label in its grid whose text matches the bindable Stage value: each change to
 * Stage runs the property-changed callback, which recolors every Label child as selected or
 * unselected, so only matching labels stand out.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DALSAFEN.Mobile.Modules.Inspect.App.Views.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InspectionStageControl : ContentView
    {
        /// <summary>
        /// Defaults to empty and binds two-way; the callback fires only when the value actually
        /// changes.
        /// </summary>
        public static BindableProperty StageProperty = BindableProperty.Create("Stage", typeof(string), typeof(InspectionStageControl), string.Empty, BindingMode.TwoWay, null,
              (bindable, oldValue, newValue) => ((InspectionStageControl)bindable).HighlightSelected(), null, null, null);

        public InspectionStageControl()
        {
            InitializeComponent();
        }

        public void HighlightSelected()
        {
        	foreach (View child in grid.Children)
        	{
        		Label label = child as Label;
        		if (label != null)
        		{
					// The match ignores case, so "Review" matches "review", and every label with
					// matching text is highlighted.
					if (label.Text.Equals(Stage, StringComparison.InvariantCultureIgnoreCase))
						SetSelected(label);
					else
						SetUnselected(label);
				}
			}
        }

      	private void SetSelected(Label label)
        {
        	label.TextColor = Color.White;
        	// The cast requires these application resource keys to hold Color values.
        	label.BackgroundColor = (Color)(Application.Current.Resources["LorriTroLightBlue"]);
        }

        private void SetUnselected(Label label)
        {
			label.TextColor = Color.Black;
			label.BackgroundColor = (Color)(Application.Current.Resources["Background"]);
        }

        public string Stage
        {
            get { return (string)GetValue(StageProperty); }
            set { SetValue(StageProperty, value); }
        }
    }
}
