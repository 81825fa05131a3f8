/*
 * Typed messages passed between parts of the app, each built only through a static Create factory,
 * since every property has a protected or private init setter. Each family pairs the shared sender
 * type and optional text with its own enum value. The BLE, network, sync and tab families also
 * have a generic subclass that adds a payload, while user and orchestrator messages carry none.
 * Because a generic message derives from its plain one, a receiver of BleMessage also gets
 * BleMessage<T> instances and can test for the payload type.
 */
namespace prilalin.lorremex.common.MessagesCenter;

/// <summary>
/// Base of every message: who sent it, and an optional text that goes with it.
/// </summary>
public abstract class GenericMessage
{
    /// <summary>
    /// The class of the sender, not the sending object, so receivers can tell sources apart but
    /// cannot call back into them.
    /// </summary>
    public Type Sender { get; protected init; }
    /// <summary>
    /// Null unless the caller passes a description, since every Create defaults it to null.
    /// </summary>
    public string ErrorMessageDescription { get; protected init; }
}

public class BleMessage : GenericMessage
{
    public BleMessages Message { get; protected init; }

    public static BleMessage Create(Type sender, BleMessages message, string description = null) =>
        new() { Sender = sender, Message = message, ErrorMessageDescription = description };
}

/// <summary>
/// Calling Create on this type without a payload argument resolves to the inherited
/// BleMessage.Create and yields a plain BleMessage with no payload; the same holds for the other
/// generic message types.
/// </summary>
public class BleMessage<T> : BleMessage
{
    public T Payload { get; private init; }

    public static BleMessage<T> Create(Type sender, T payload, BleMessages message, string description = null) =>
        new() { Sender = sender, Payload = payload, Message = message, ErrorMessageDescription = description };
}

public class NetworkMessage : GenericMessage
{
    public NetworkMessages Message { get; protected init; }

    public static NetworkMessage Create(Type sender, NetworkMessages message, string description = null) =>
        new() { Sender = sender, Message = message, ErrorMessageDescription = description };
}

public class NetworkMessage<T> : NetworkMessage
{
    public T Payload { get; private init; }

    public static NetworkMessage<T> Create(Type sender, T payload, NetworkMessages message, string description = null) =>
        new() { Sender = sender, Payload = payload, Message = message, ErrorMessageDescription = description };
}

public class SyncMessage : GenericMessage
{
    public SyncMessages Message { get; protected init; }

    public static SyncMessage Create(Type sender, SyncMessages message, string description = null) =>
        new() { Sender = sender, Message = message, ErrorMessageDescription = description };
}

public class SyncMessage<T> : SyncMessage
{
    public T Payload { get; private init; }

    public static SyncMessage<T> Create(Type sender, T payload, SyncMessages message, string description = null) =>
        new() { Sender = sender, Payload = payload, Message = message, ErrorMessageDescription = description };
}

public class TabMessage : GenericMessage
{
    public TabMessages Message { get; protected init; }

    public static TabMessage Create(Type sender, TabMessages message, string description = null) =>
        new() { Sender = sender, Message = message, ErrorMessageDescription = description };
}

public class TabMessage<T> : TabMessage
{
    public T Payload { get; private init; }

    public static TabMessage<T> Create(Type sender, T payload, TabMessages message, string description = null) =>
        new() { Sender = sender, Payload = payload, Message = message, ErrorMessageDescription = description };
}

public class UserMessage : GenericMessage
{
    public UserMessages Message { get; protected init; }

    public static UserMessage Create(Type sender, UserMessages message, string description = null) =>
        new() { Sender = sender, Message = message, ErrorMessageDescription = description };
}

public class OrchestratorMessage : GenericMessage
{
    public OrchestratorMessages Message { get; protected init; }

    public static OrchestratorMessage Create(Type sender, OrchestratorMessages message, string description = null) =>
        new() { Sender = sender, Message = message, ErrorMessageDescription = description };
}
