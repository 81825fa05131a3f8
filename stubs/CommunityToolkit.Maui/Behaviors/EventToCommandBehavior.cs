// Stand-in for CommunityToolkit.Maui's EventToCommandBehavior (not served here): runs Command when the named
// event of the attached element fires, with CommandParameter or else the event's args as parameter.
using System.Reflection;
using System.Windows.Input;
using Microsoft.Maui.Controls;

namespace CommunityToolkit.Maui.Behaviors;

public class EventToCommandBehavior : BaseBehavior<VisualElement>
{
    public static readonly BindableProperty EventNameProperty =
        BindableProperty.Create(nameof(EventName), typeof(string), typeof(EventToCommandBehavior), propertyChanged: OnEventNameChanged);

    public static readonly BindableProperty CommandProperty =
        BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(EventToCommandBehavior));

    public static readonly BindableProperty CommandParameterProperty =
        BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(EventToCommandBehavior));

    static readonly MethodInfo onEventMethod =
        typeof(EventToCommandBehavior).GetMethod(nameof(OnTriggerHandled), BindingFlags.Instance | BindingFlags.NonPublic);

    EventInfo eventInfo;
    Delegate handler;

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

    public object CommandParameter
    {
        get => GetValue(CommandParameterProperty);
        set => SetValue(CommandParameterProperty, value);
    }

    protected override void OnAttachedTo(VisualElement bindable)
    {
        base.OnAttachedTo(bindable);
        Subscribe();
    }

    protected override void OnDetachingFrom(VisualElement bindable)
    {
        Unsubscribe();
        base.OnDetachingFrom(bindable);
    }

    void Subscribe()
    {
        if (View is null || string.IsNullOrEmpty(EventName))
        {
            return;
        }

        eventInfo = View.GetType().GetRuntimeEvent(EventName)
            ?? throw new ArgumentException($"EventToCommandBehavior: {View.GetType().Name} has no event named {EventName}.");
        handler = onEventMethod.CreateDelegate(eventInfo.EventHandlerType, this);
        eventInfo.AddEventHandler(View, handler);
    }

    void Unsubscribe()
    {
        if (eventInfo is not null && View is not null)
        {
            eventInfo.RemoveEventHandler(View, handler);
        }
        eventInfo = null;
        handler = null;
    }

    void OnTriggerHandled(object sender, EventArgs eventArgs)
    {
        // This stub has no EventArgsConverter property, unlike CommunityToolkit.Maui, whose
        // EventToCommandBehavior can pass the event args through that converter to form the
        // command parameter.
        var parameter = CommandParameter ?? eventArgs;
        var command = Command;
        if (command?.CanExecute(parameter) == true)
        {
            command.Execute(parameter);
        }
    }

    static void OnEventNameChanged(BindableObject bindable, object oldValue, object newValue)
    {
        var behavior = (EventToCommandBehavior)bindable;
        behavior.Unsubscribe();
        behavior.Subscribe();
    }
}
