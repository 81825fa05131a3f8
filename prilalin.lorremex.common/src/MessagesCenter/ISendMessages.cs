/*
 * Has the same subscription shape as IPrilalinMessagingCenter, but SendMessage also passes a
 * sender object with each message.
 */
using CommunityToolkit.Mvvm.Messaging;
using System;

namespace prilalin.lorremex.common.MessagesCenter
{
    public interface ISendMessages
    {
        void SendMessage<TMESSAGE>(object sender, TMESSAGE message) where TMESSAGE : GenericMessage;
        void Subscribe<TMESSAGE>(object subscriber, Action<TMESSAGE> callback) where TMESSAGE : GenericMessage;
        void Unsubscribe<TMESSAGE>(object subscriber) where TMESSAGE : GenericMessage;
    }
}
