/*
 * Type-keyed publish and subscribe for messages constrained to GenericMessage; the subscriber
 * object identifies which registrations Unsubscribe removes.
 */
using CommunityToolkit.Mvvm.Messaging;
using System;

namespace prilalin.lorremex.common.MessagesCenter;

public interface IPrilalinMessagingCenter
{
    void Send<TMESSAGE>(TMESSAGE message) where TMESSAGE : GenericMessage;
    void Subscribe<TMESSAGE>(object subscriber, Action<TMESSAGE> callback) where TMESSAGE : GenericMessage;
    void Unsubscribe<TMESSAGE>(object subscriber) where TMESSAGE : GenericMessage;
}
