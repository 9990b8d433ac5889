using Rg.Plugins.Popup.Pages;
using DALSAFEN.Shared.XamarinForms.Effects;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DALSAFEN.Mobile.Modules.HoursOfService.App.Controls
{
    /// <summary>
    ///   Class for <c>BottomDrawerPopup</c> which is popup which appears at the bottom of the screen.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BottomDrawerPopup : PopupPage
    {
        /// <summary>
        ///   <c>BindableProperty</c> for <c>LeftButtonCommand</c> which can be binded to button.
        /// </summary>
        public static readonly BindableProperty LeftButtonCommandProperty = BindableProperty.Create("LeftButtonCommand",
            typeof(Command),
            typeof(BottomDrawerPopup),
            null,
            BindingMode.OneWay);

        /// <summary>
        ///   <c>BindableProperty</c> for <c>RightButtonCommand</c> which can be binded to button.
        /// </summary>
        public static readonly BindableProperty RightButtonCommandProperty = BindableProperty.Create("RightButtonCommand",
            typeof(Command),
            typeof(BottomDrawerPopup),
            null,
            BindingMode.OneWay);

        /// <summary>
        ///   <c>BindableProperty</c> for <c>LeftButtonText</c> which can be binded to button.
        /// </summary>
        public static readonly BindableProperty LeftButtonTextProperty = BindableProperty.Create("LeftButtonText",
            typeof(string),
            typeof(BottomDrawerPopup),
            null,
            BindingMode.OneWay);

        /// <summary>
        ///   <c>BindableProperty</c> for <c>RightButtonText</c> which can be binded to button.
        /// </summary>
        public static readonly BindableProperty RightButtonTextProperty = BindableProperty.Create("RightButtonText",
            typeof(string),
            typeof(BottomDrawerPopup),
            null,
            BindingMode.OneWay);

        /// <summary>
        ///   <c>BindableProperty</c> for <c>IsLeftButtonEnabled</c> which can be true or false.
        /// </summary>
        public static readonly BindableProperty IsLeftButtonEnabledProperty = BindableProperty.Create(nameof(IsLeftButtonEnabled), typeof(bool),
            typeof(BottomDrawerPopup), true,
            BindingMode.OneWay);

        /// <summary>
        ///   <c>BindableProperty</c> for <c>IsRightButtonEnabled</c> which can be true or false.
        /// </summary>
        public static readonly BindableProperty IsRightButtonEnabledProperty = BindableProperty.Create(nameof(IsRightButtonEnabled), typeof(bool),
            typeof(BottomDrawerPopup), true,
            BindingMode.OneWay);
        
        /// <summary>
        ///   <c>BindableProperty</c> for <c>SubTitle</c>.
        /// </summary>
        public static readonly BindableProperty SubTitleProperty = BindableProperty.Create(nameof(SubTitle), typeof(string),
            typeof(BottomDrawerPopup), null,
            BindingMode.OneWay);

        /// <summary>
        /// InitializeComponent loads the XAML control template, whose TemplateBindings read the
        /// properties below. The title label binds to the page's inherited Title, and page content
        /// shows through the ContentPresenter under the divider.
        /// </summary>
        public BottomDrawerPopup() => InitializeComponent();

        /// <summary>
        ///   Gets or sets <c>LeftButtonCommand</c> from BottomDrawerPopup.
        /// </summary>
        public Command LeftButtonCommand {
            // Typed as Command rather than ICommand, so only Command instances fit. The property
            // is registered under a string literal, not nameof, so a rename must update that
            // literal too.
            get => (Command)GetValue(LeftButtonCommandProperty);
            set => SetValue(LeftButtonCommandProperty, value);
        }

        /// <summary>
        ///   Gets or sets <c>RightButtonCommand</c> from BottomDrawerPopup.
        /// </summary>
        public Command RightButtonCommand {
            get => (Command)GetValue(RightButtonCommandProperty);
            set => SetValue(RightButtonCommandProperty, value);
        }

        /// <summary>
        ///   Gets or sets <c>LeftButtonText</c> from BottomDrawerPopup.
        /// </summary>
        public string LeftButtonText {
            // Registered under a string literal like the command properties; a rename must update
            // it as well. Defaults to null.
            get => (string)GetValue(LeftButtonTextProperty);
            set => SetValue(LeftButtonTextProperty, value);
        }

        /// <summary>
        ///   Gets or sets <c>RightButtonText</c> from BottomDrawerPopup.
        /// </summary>
        public string RightButtonText {
            get => (string)GetValue(RightButtonTextProperty);
            set => SetValue(RightButtonTextProperty, value);
        }

        /// <summary>
        ///   Gets or sets <c>IsLeftButtonEnabled</c> from BottomDrawerPopup.
        /// </summary>
        public bool IsLeftButtonEnabled {
            // Defaults to true. In the template this only switches the label's text colour through
            // DataTriggers; the tap recognizer binds to LeftButtonCommand independently of it.
            get => (bool)GetValue(IsLeftButtonEnabledProperty);
            set => SetValue(IsLeftButtonEnabledProperty, value);
        }

        /// <summary>
        ///   Gets or sets <c>IsRightButtonEnabled</c> from BottomDrawerPopup.
        /// </summary>
        public bool IsRightButtonEnabled {
            // Defaults to true and, as on the left, only drives the text colour;
            // RightButtonCommand is bound to the tap on its own.
            get => (bool)GetValue(IsRightButtonEnabledProperty);
            set => SetValue(IsRightButtonEnabledProperty, value);
        }

        /// <summary>
        ///   Gets or sets <c>Subtitle</c> from BottomDrawerPopup.
        /// </summary>
        public string SubTitle {
            // Defaults to null. The subtitle label's visibility is bound through
            // HideWhenNullOrWhiteSpaceConverter.
            get => (string)GetValue(SubTitleProperty);
            set => SetValue(SubTitleProperty, value);
        }

    }
}
