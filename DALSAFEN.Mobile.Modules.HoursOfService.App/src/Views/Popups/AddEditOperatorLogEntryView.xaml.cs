/*
 * Builds the hours-of-service log entry drawer in code and binds its controls to view model
 * properties and commands by path name. InitializeComponent assembles the layout, with
 * CreateDutyButton and CreateErrorLabel producing the repeated pieces. Styles, colors and
 * converters all come through GetResource. The local resource dictionary is set first so that
 * later lookups can find SelectedStateTextColor. Visual states place the form below the four duty
 * buttons in portrait, and in column 1, row 0 in landscape.
 */
using System;
using System.Collections.Generic;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Services;
using DALSAFEN.Mobile.Modules.HoursOfService.App.Controls;
using DALSAFEN.Mobile.Modules.HoursOfService.App.ViewModels.Popups;
using DALSAFEN.Shared.HoursOfService.Common.Enums;
using DALSAFEN.Shared.XamarinForms.Controls;
using DALSAFEN.Shared.XamarinForms.Effects;
using DALSAFEN.Shared.XamarinForms.Triggers;
using OrientationStateTrigger = DALSAFEN.Shared.XamarinForms.Triggers.OrientationStateTrigger;
using Xamarin.CommunityToolkit.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace DALSAFEN.Mobile.Modules.HoursOfService.App.Views.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddEditOperatorLogEntryView : BottomDrawerPopup
    {
        public AddEditOperatorLogEntryView()
        {
            // Builds the drawer's controls before anything touches them.
            InitializeComponent();
        }

        /// <summary>
        /// The title trigger swaps in the edit text when IsNotNullConverter turns ExistingEntry
        /// into a value matching "True".
        /// </summary>
        private void InitializeComponent()
        {
            Resources = new ResourceDictionary
            {
                { "SelectedStateTextColor", Color.White }
            };

            Title = Strings.AddEvent_Label_Title_Add;
            SetBinding(BottomDrawerPopup.SubTitleProperty, new Binding("SelectedDate", stringFormat: "{0:MMMM dd, yyyy}"));
            SetValue(BottomDrawerPopup.LeftButtonTextProperty, Strings.Cancel);
            SetBinding(BottomDrawerPopup.LeftButtonCommandProperty, new Binding("CancelCommand"));
            SetValue(BottomDrawerPopup.IsLeftButtonEnabledProperty, true);
            SetValue(BottomDrawerPopup.RightButtonTextProperty, Strings.AddEvent_Button_Submit);
            SetBinding(BottomDrawerPopup.RightButtonCommandProperty, new Binding("SaveCommand"));
            SetBinding(BottomDrawerPopup.IsRightButtonEnabledProperty, new Binding("SubmitAllowed"));
            CloseWhenBackgroundIsClicked = false;

            var editTitleTrigger = new DataTrigger(typeof(BottomDrawerPopup))
            {
                Binding = new Binding("ExistingEntry", converter: GetResource<IValueConverter>("IsNotNullConverter")),
                Value = "True"
            };
            editTitleTrigger.Setters.Add(new Setter { Property = Page.TitleProperty, Value = Strings.AddEvent_Label_Title_Edit });
            Triggers.Add(editTitleTrigger);

            var loadingIndicator = new ActivityIndicator
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                WidthRequest = 40,
                HeightRequest = 40,
                IsRunning = true
            };
            loadingIndicator.SetBinding(IsVisibleProperty, new Binding("IsLoading"));

            var dutyButtonsGrid = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Star }
                },
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Star },
                    new RowDefinition { Height = GridLength.Star }
                }
            };
            dutyButtonsGrid.Children.Add(CreateDutyButton(Strings.Status_Button_Duty_Off, "RequestOffDutyCommand", HosOperatorDutyStatus.OffDuty), 0, 0);
            dutyButtonsGrid.Children.Add(CreateDutyButton(Strings.Status_Button_Duty_On, "RequestOnDutyCommand", HosOperatorDutyStatus.OnDuty), 1, 0);
            dutyButtonsGrid.Children.Add(CreateDutyButton(Strings.AddEvent_Button_SleeperBerth, "RequestSleeperBerthDutyCommand", HosOperatorDutyStatus.SleeperBerth), 0, 1);
            dutyButtonsGrid.Children.Add(CreateDutyButton(Strings.AddEvent_Button_Driving, "RequestDrivingCommand", HosOperatorDutyStatus.Driving), 1, 1);

            var formLayout = new StackLayout();
            Grid.SetColumn(formLayout, 0);
            Grid.SetRow(formLayout, 1);

            var landscapeState = new VisualState { Name = "Landscape" };
            var landscapeTrigger = new OrientationStateTrigger();
            landscapeTrigger.SetValue(OrientationStateTrigger.OrientationProperty, DeviceOrientation.Landscape);
            landscapeState.StateTriggers.Add(landscapeTrigger);
            landscapeState.Setters.Add(new Setter { Property = Grid.ColumnProperty, Value = 1 });
            landscapeState.Setters.Add(new Setter { Property = Grid.RowProperty, Value = 0 });

            var portraitState = new VisualState { Name = "Portrait" };
            var portraitTrigger = new OrientationStateTrigger();
            portraitTrigger.SetValue(OrientationStateTrigger.OrientationProperty, DeviceOrientation.Portrait);
            portraitState.StateTriggers.Add(portraitTrigger);
            portraitState.Setters.Add(new Setter { Property = Grid.ColumnProperty, Value = 0 });
            portraitState.Setters.Add(new Setter { Property = Grid.RowProperty, Value = 1 });
            portraitState.Setters.Add(new Setter { Property = Xamarin.Forms.Layout.PaddingProperty, Value = new Thickness(0, 10, 0, 0) });

            var orientationStates = new VisualStateGroup();
            orientationStates.States.Add(landscapeState);
            orientationStates.States.Add(portraitState);
            VisualStateManager.GetVisualStateGroups(formLayout).Add(orientationStates);

            var timePicker = new PaddedTimePicker
            {
                Style = GetResource<Style>("HOS_Popup_TimePicker"),
                MinimumHeightRequest = 40
            };
            timePicker.SetBinding(TimePicker.TimeProperty, new Binding("SelectedTime"));
            timePicker.SetBinding(IsEnabledProperty, new Binding("AllowOperatorToSelectTime"));
            timePicker.SetValue(PaddedTimePicker.PaddingProperty, new Thickness(5));
            timePicker.SetValue(RoundCornersEffect.CornerRadiusProperty, 5);
            timePicker.Effects.Add(new RemoveEntryBorderEffect());
            formLayout.Children.Add(timePicker);

            var timeConflictLabel = CreateErrorLabel("TimeConflict");
            timeConflictLabel.SetBinding(Label.TextProperty, new Binding("TimeConflictMessage"));
            formLayout.Children.Add(timeConflictLabel);

            var exemptionConflictLabel = CreateErrorLabel("HasExemptionDutyStatusConflict");
            exemptionConflictLabel.Text = Strings.AddEvent_Label_Invalid_Exemption_Status;
            formLayout.Children.Add(exemptionConflictLabel);

            var locationLayout = new StackLayout { Orientation = StackOrientation.Horizontal };

            var cityEntry = new PaddedEntry
            {
                Placeholder = Strings.AddEvent_Placeholder_EnterCity,
                Style = GetResource<Style>("HOS_Popup_Entry"),
                HeightRequest = 40,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            cityEntry.SetBinding(IsEnabledProperty, new Binding("AllowOperatorToSelectLocation"));
            cityEntry.SetBinding(Entry.TextProperty, new Binding("SelectedCity"));
            cityEntry.SetValue(PaddedEntry.PaddingProperty, new Thickness(5));
            cityEntry.SetValue(RoundCornersEffect.CornerRadiusProperty, 5);
            cityEntry.Effects.Add(new RemoveEntryBorderEffect());
            locationLayout.Children.Add(cityEntry);

            var statePicker = new PaddedPicker
            {
                Title = Strings.AddEvent_Placeholder_SelectState,
                Style = GetResource<Style>("HOS_Popup_Picker"),
                WidthRequest = 70,
                ItemDisplayBinding = new Binding("Id")
            };
            statePicker.SetBinding(IsEnabledProperty, new Binding("AllowOperatorToSelectLocation"));
            statePicker.SetValue(PaddedPicker.PaddingProperty, new Thickness(5));
            statePicker.SetBinding(Picker.ItemsSourceProperty, new Binding("AvailableStates"));
            statePicker.SetBinding(Picker.SelectedItemProperty, new Binding("SelectedState"));
            statePicker.SetValue(RoundCornersEffect.CornerRadiusProperty, 5);
            statePicker.Effects.Add(new RemoveEntryBorderEffect());
            locationLayout.Children.Add(statePicker);

            formLayout.Children.Add(locationLayout);

            var cityTooShortLabel = CreateErrorLabel("LocationDescriptionTooShort");
            cityTooShortLabel.Text = Strings.AddEvent_Label_City_Name_Too_Short;
            formLayout.Children.Add(cityTooShortLabel);

            var cityTooLongLabel = CreateErrorLabel("LocationDescriptionTooLong");
            cityTooLongLabel.Text = Strings.AddEvent_Label_City_Name_Too_Long;
            formLayout.Children.Add(cityTooLongLabel);

            var notesEditor = new Editor
            {
                Placeholder = Strings.AddEvent_Label_Notes,
                Style = GetResource<Style>("HOS_Popup_Editor"),
                AutoSize = EditorAutoSizeOption.TextChanges
            };
            notesEditor.SetBinding(Editor.TextProperty, new Binding("OperatorNotes"));
            notesEditor.SetValue(RoundCornersEffect.CornerRadiusProperty, 5);
            notesEditor.Effects.Add(new RemoveEntryBorderEffect());
            formLayout.Children.Add(notesEditor);

            var notesTooShortLabel = CreateErrorLabel("NoteDescriptionTooShort");
            notesTooShortLabel.Text = Strings.AddEvent_Label_Notes_Too_Short;
            formLayout.Children.Add(notesTooShortLabel);

            var deleteLabel = new Label
            {
                Text = Strings.AddEvent_Label_Title_Delete,
                HorizontalOptions = LayoutOptions.Center,
                TextColor = GetResource<Color>("IS_Red"),
                FontAttributes = FontAttributes.Bold,
                Margin = new Thickness(0, 30, 0, 0)
            };
            var deleteTap = new TapGestureRecognizer();
            deleteTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("DeleteCommand"));
            deleteLabel.GestureRecognizers.Add(deleteTap);
            var deleteVisibility = new MultiBinding { Converter = GetResource<IMultiValueConverter>("AllTrueConverter") };
            deleteVisibility.Bindings.Add(new Binding("ExistingEntry", converter: GetResource<IValueConverter>("IsNotNullConverter")));
            deleteVisibility.Bindings.Add(new Binding("AllowOperatorToDeleteEntry"));
            deleteLabel.SetBinding(IsVisibleProperty, deleteVisibility);
            formLayout.Children.Add(deleteLabel);

            var contentGrid = new Grid
            {
                Margin = new Thickness(0),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                ColumnSpacing = 20,
                RowSpacing = 10,
                Padding = new Thickness(0),
                RowDefinitions =
                {
                    new RowDefinition { Height = new GridLength(144) },
                    new RowDefinition { Height = GridLength.Star }
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Star }
                }
            };
            contentGrid.Children.Add(dutyButtonsGrid);
            contentGrid.Children.Add(formLayout);

            var scrollView = new ScrollView { Content = contentGrid };

            var mainLayout = new StackLayout { VerticalOptions = LayoutOptions.FillAndExpand };
            mainLayout.Children.Add(scrollView);

            var rootGrid = new Grid();
            rootGrid.Children.Add(loadingIndicator);
            rootGrid.Children.Add(mainLayout);

            SetValue(ContentPage.ContentProperty, rootGrid);
        }

        private Frame CreateDutyButton(string text, string commandPath, HosOperatorDutyStatus status)
        {
            var frame = new Frame { Style = GetResource<Style>("DutyButtonFrame") };

            var tap = new TapGestureRecognizer();
            tap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding(commandPath));
            frame.GestureRecognizers.Add(tap);

            // Each button's frame and label triggers use the same status, so only the button
            // matching SelectedStatus turns blue with the selected text color. For example,
            // Driving highlights the cell at column 1, row 1.
            var selectedFrameTrigger = new DataTrigger(typeof(Frame))
            {
                Binding = new Binding("SelectedStatus"),
                Value = status
            };
            selectedFrameTrigger.Setters.Add(new Setter { Property = BackgroundColorProperty, Value = GetResource<object>("IS_Blue") });
            frame.Triggers.Add(selectedFrameTrigger);

            var label = new Label
            {
                Style = GetResource<Style>("DutyButtonText"),
                Text = text
            };
            var selectedTextTrigger = new DataTrigger(typeof(Label))
            {
                Binding = new Binding("SelectedStatus"),
                Value = status
            };
            selectedTextTrigger.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = GetResource<object>("SelectedStateTextColor") });
            label.Triggers.Add(selectedTextTrigger);

            frame.Content = label;
            return frame;
        }

        /// <summary>
        /// Visibility follows the boolean at visibilityPath; callers set or bind Text afterwards.
        /// </summary>
        private Label CreateErrorLabel(string visibilityPath)
        {
            var label = new Label
            {
                HorizontalOptions = LayoutOptions.Fill,
                HorizontalTextAlignment = TextAlignment.Center,
                TextColor = GetResource<Color>("IS_Red")
            };
            label.SetBinding(IsVisibleProperty, new Binding(visibilityPath));
            return label;
        }

        /// <summary>
        /// A key such as IS_Red, missing locally, is read from the application's resources. A key
        /// missing from both throws KeyNotFoundException, and a value of another type fails the
        /// cast.
        /// </summary>
        private T GetResource<T>(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
            {
                return (T)value;
            }

            if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out value))
            {
                return (T)value;
            }

            throw new KeyNotFoundException($"StaticResource not found for key {key}");
        }
    }
}
