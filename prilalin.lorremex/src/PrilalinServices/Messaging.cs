using CommunityToolkit.Mvvm.Messaging;
using prilalin.lorremex.common.MessagesCenter;

namespace prilalin.lorremex.PrilalinServices;

/// <summary>
/// Every instance uses the one app-wide messenger, so a message reaches each subscriber to its
/// type whoever sent it. Subscribers are held weakly: a page that is gone stops receiving.
/// </summary>
public class PrilalinMessagingCenter : IPrilalinMessagingCenter
{
    private static IMessenger Messenger => WeakReferenceMessenger.Default;

    public void Send<TMESSAGE>(TMESSAGE message) where TMESSAGE : GenericMessage =>
        Messenger.Send(message);

    /// <summary>
    /// A second subscription of the same subscriber to the same type replaces the first.
    /// </summary>
    public void Subscribe<TMESSAGE>(object subscriber, Action<TMESSAGE> callback) where TMESSAGE : GenericMessage
    {
        Messenger.Unregister<TMESSAGE>(subscriber);
        Messenger.Register<object, TMESSAGE>(subscriber, (_, message) => callback(message));
    }

    public void Unsubscribe<TMESSAGE>(object subscriber) where TMESSAGE : GenericMessage =>
        Messenger.Unregister<TMESSAGE>(subscriber);
}

/// <summary>
/// The same bus; the sender travels inside the message.
/// </summary>
public class GenericMessageSender : ISendMessages
{
    private readonly PrilalinMessagingCenter _center = new();

    public void SendMessage<TMESSAGE>(object sender, TMESSAGE message) where TMESSAGE : GenericMessage =>
        _center.Send(message);

    public void Subscribe<TMESSAGE>(object subscriber, Action<TMESSAGE> callback) where TMESSAGE : GenericMessage =>
        _center.Subscribe(subscriber, callback);

    public void Unsubscribe<TMESSAGE>(object subscriber) where TMESSAGE : GenericMessage =>
        _center.Unsubscribe<TMESSAGE>(subscriber);
}
