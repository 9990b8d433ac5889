/*
 * A three-state pass/fail input whose IsFailed is null until the user chooses, then false for pass
 * or true for fail. The two commands write IsFailed, and its change callback moves the pass
 * button, the fail button and a label into visual states, so any write, whether from a binding or
 * a command, updates the look. Button captions come from two text properties whose callbacks copy
 * them onto the buttons.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DALSAFEN.Mobile.Modules.Inspect.App.Views.Controls.PerformInspection
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PassFailEntry : ContentView
    {
        /// <summary>
        /// Two-way by default so a choice made through the commands flows back to the bound source;
        /// the null default means nothing entered yet.
        /// </summary>
        public static BindableProperty IsFailedProperty =
            BindableProperty.Create("IsFailed", typeof(bool?), typeof(PassFailEntry), null,
                defaultBindingMode: BindingMode.TwoWay,
                propertyChanged: OnIsFailedPropertyChanged);

        /// <summary>
        /// The callback runs only when the value changes, so the default "Pass" is not copied onto
        /// the button here; the button keeps its XAML text until a different value is set.
        /// </summary>
        public static BindableProperty PassButtonTextProperty =
            BindableProperty.Create("PassButtonText", typeof(string), typeof(PassFailEntry), "Pass",
                defaultBindingMode: BindingMode.TwoWay,
                propertyChanged: OnPassButtonTextPropertyChanged);

        public static BindableProperty FailButtonTextProperty =
            BindableProperty.Create("FailButtonText", typeof(string), typeof(PassFailEntry), "Fail",
                defaultBindingMode: BindingMode.TwoWay, propertyChanged: OnFailButtonTextProperty);

        public string PassButtonText
        {
            set => SetValue(PassButtonTextProperty, value);
            get => (string) GetValue(PassButtonTextProperty);
        }

        public string FailButtonText
        {
            set => SetValue(FailButtonTextProperty, value);
            get => (string) GetValue(FailButtonTextProperty);
        }

        private System.Windows.Input.ICommand _controlSetFailCommand;

        /// <summary>
        /// Built on first read and cached, so every binding receives the same command instance.
        /// </summary>
        public System.Windows.Input.ICommand ControlSetFailCommand =>
            _controlSetFailCommand ?? (_controlSetFailCommand = new Command(arg => IsFailed = true));

        private System.Windows.Input.ICommand _controlSetPassCommand;

        public System.Windows.Input.ICommand ControlSetPassCommand =>
            _controlSetPassCommand ?? (_controlSetPassCommand = new Command(arg => IsFailed = false));


        public bool? IsFailed
        {
            set => SetValue(IsFailedProperty, value);
            get => (bool?) GetValue(IsFailedProperty);
        }


        public PassFailEntry()
        {
            InitializeComponent();
            // Needed because the change callback does not fire for the null default; with IsFailed
            // null both buttons become Unselected and the label NotEntered.
            UpdateVisualStates();
        }

        private void UpdateVisualStates()
        {
            // Comparing with false and true rather than negating keeps null apart, so null leaves
            // both buttons Unselected.
            VisualStateManager.GoToState(PassButton, IsFailed == false ? "Selected" : "Unselected");
            VisualStateManager.GoToState(FailButton, IsFailed == true ? "Selected" : "Unselected");
            VisualStateManager.GoToState(NotEnteredLabel, IsFailed == null ? "NotEntered" : "Entered");
        }

        public void SetPassButtonText()
        {
            PassButton.Text = PassButtonText;
        }

        public void SetFailButtonText()
        {
            FailButton.Text = FailButtonText;
        }

        /// <summary>
        /// Ignores oldValue and newValue and re-reads IsFailed inside UpdateVisualStates.
        /// </summary>
        private static void OnIsFailedPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (bindable is PassFailEntry passFailEntry)
            {
                passFailEntry.UpdateVisualStates();
            }
        }

        private static void OnPassButtonTextPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (bindable is PassFailEntry passFailEntry)
            {
                passFailEntry.SetPassButtonText();
            }
        }

        private static void OnFailButtonTextProperty(BindableObject bindable, object oldValue, object newValue)
        {
            if (bindable is PassFailEntry passFailEntry)
            {
                passFailEntry.SetFailButtonText();
            }
        }
    }
}
