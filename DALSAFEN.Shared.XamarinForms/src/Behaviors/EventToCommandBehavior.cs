using System;
using System.Reflection;
using System.Windows.Input;
using Xamarin.Forms;

namespace DALSAFEN.Shared.XamarinForms.Behaviors
{
    /// <summary>
    /// Runs Command when the attached view raises the event named EventName (e.g. Completed, Focused, Unfocused).
    /// The behaviour shares the view's BindingContext, so Command binds to the page's view model.
    /// </summary>
    public class EventToCommandBehavior : Behavior<VisualElement>
    {
        public static readonly BindableProperty EventNameProperty =
            BindableProperty.Create(nameof(EventName), typeof(string), typeof(EventToCommandBehavior), null, propertyChanged: OnEventNameChanged);

        public static readonly BindableProperty CommandProperty =
            BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(EventToCommandBehavior), null);

        private static readonly MethodInfo _onEventMethod = typeof(EventToCommandBehavior).GetMethod(nameof(OnEvent), BindingFlags.Instance | BindingFlags.NonPublic);

        private VisualElement _associatedObject;
        private EventInfo _eventInfo;
        private Delegate _handler;

        public string EventName
        {
            get => (string)GetValue(EventNameProperty);
            set => SetValue(EventNameProperty, value);
        }

        public ICommand Command
        {
            get => (ICommand)GetValue(CommandProperty);
            set => SetValue(CommandProperty, value);
        }

        protected override void OnAttachedTo(VisualElement bindable)
        {
            base.OnAttachedTo(bindable);
            _associatedObject = bindable;
            BindingContext = bindable.BindingContext;
            bindable.BindingContextChanged += OnAssociatedBindingContextChanged;
            RegisterEvent(EventName);
        }

        protected override void OnDetachingFrom(VisualElement bindable)
        {
            DeregisterEvent();
            bindable.BindingContextChanged -= OnAssociatedBindingContextChanged;
            _associatedObject = null;
            base.OnDetachingFrom(bindable);
        }

        private void OnAssociatedBindingContextChanged(object sender, EventArgs e) => BindingContext = _associatedObject?.BindingContext;

        private static void OnEventNameChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var behavior = (EventToCommandBehavior)bindable;
            if (behavior._associatedObject == null)
                return;
            behavior.DeregisterEvent();
            behavior.RegisterEvent((string)newValue);
        }

        private void RegisterEvent(string name)
        {
            if (string.IsNullOrWhiteSpace(name))
                return;

            _eventInfo = _associatedObject.GetType().GetRuntimeEvent(name)
                ?? throw new ArgumentException($"EventToCommandBehavior: Can't register the '{name}' event.");
            _handler = _onEventMethod.CreateDelegate(_eventInfo.EventHandlerType, this);
            _eventInfo.AddEventHandler(_associatedObject, _handler);
        }

        private void DeregisterEvent()
        {
            if (_eventInfo != null && _handler != null)
                _eventInfo.RemoveEventHandler(_associatedObject, _handler);
            _eventInfo = null;
            _handler = null;
        }

        private void OnEvent(object sender, EventArgs eventArgs)
        {
            if (Command?.CanExecute(null) == true)
                Command.Execute(null);
        }
    }
}
