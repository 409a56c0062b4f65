using System;
using System.Reflection;
using System.Windows.Input;
using Xamarin.Forms;

namespace CRM.Shared.EventToCommand
{
    /// <summary>
    /// Runs Command when the view raises the event named EventName. The command gets CommandParameter
    /// when set, else the event's args through EventArgsConverter, else the args themselves.
    /// </summary>
    public class EventToCommandBehavior : BindableBehavior<View>
    {
        public static readonly BindableProperty EventNameProperty = BindableProperty.Create("EventName", typeof(string), typeof(EventToCommandBehavior), null, propertyChanged: OnEventNameChanged);
        public static readonly BindableProperty CommandProperty = BindableProperty.Create("Command", typeof(ICommand), typeof(EventToCommandBehavior), null);
        public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create("CommandParameter", typeof(object), typeof(EventToCommandBehavior), null);
        public static readonly BindableProperty EventArgsConverterProperty = BindableProperty.Create("EventArgsConverter", typeof(IValueConverter), typeof(EventToCommandBehavior), null);

        public string EventName
        {
            set { SetValue(EventNameProperty, value); }
            get { return (string)GetValue(EventNameProperty); }
        }

        public ICommand Command
        {
            set { SetValue(CommandProperty, value); }
            get { return (ICommand)GetValue(CommandProperty); }
        }

        public object CommandParameter
        {
            set { SetValue(CommandParameterProperty, value); }
            get { return GetValue(CommandParameterProperty); }
        }

        public IValueConverter EventArgsConverter
        {
            set { SetValue(EventArgsConverterProperty, value); }
            get { return (IValueConverter)GetValue(EventArgsConverterProperty); }
        }

        EventInfo eventInfo;
        Delegate eventHandler;

        protected override void OnAttachedTo(View bindable)
        {
            base.OnAttachedTo(bindable);
            // A name set before attach registers here, since OnEventNameChanged skips while no
            // view is attached.
            RegisterEvent(EventName);
        }

        protected override void OnDetachingFrom(View bindable)
        {
            // Deregistering runs before base clears AssociatedObject, because removing the handler
            // needs the view.
            DeregisterEvent();
            base.OnDetachingFrom(bindable);
        }

        static void OnEventNameChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var behavior = (EventToCommandBehavior)bindable;
            if (behavior.AssociatedObject == null)
            {
                return;
            }
            behavior.DeregisterEvent();
            behavior.RegisterEvent((string)newValue);
        }

        void RegisterEvent(string name)
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                return;
            }
            // An unknown event name throws at attach or rename time, not when the event fires.
            eventInfo = AssociatedObject.GetType().GetRuntimeEvent(name)
                ?? throw new ArgumentException($"EventToCommandBehavior: no event '{name}' on {AssociatedObject.GetType().Name}");
            // The handler signature (object, EventArgs) binds to any event whose args derive from
            // EventArgs, through delegate contravariance. Changing the signature breaks
            // CreateDelegate.
            var invoke = typeof(EventToCommandBehavior).GetTypeInfo().GetDeclaredMethod(nameof(OnEvent));
            eventHandler = invoke.CreateDelegate(eventInfo.EventHandlerType, this);
            eventInfo.AddEventHandler(AssociatedObject, eventHandler);
        }

        void DeregisterEvent()
        {
            if (eventInfo != null && eventHandler != null)
            {
                // The same delegate instance that was added must be removed, or the view keeps
                // calling it.
                eventInfo.RemoveEventHandler(AssociatedObject, eventHandler);
            }
            eventInfo = null;
            eventHandler = null;
        }

        void OnEvent(object sender, EventArgs eventArgs)
        {
            if (Command == null)
            {
                return;
            }
            object parameter = CommandParameter;
            // A null CommandParameter counts as unset, so a bound null falls through to the event
            // args.
            if (parameter == null)
            {
                parameter = EventArgsConverter != null ? EventArgsConverter.Convert(eventArgs, typeof(object), null, null) : eventArgs;
            }
            // CanExecute sees exactly the parameter that Execute will get.
            if (Command.CanExecute(parameter))
            {
                Command.Execute(parameter);
            }
        }
    }
}
