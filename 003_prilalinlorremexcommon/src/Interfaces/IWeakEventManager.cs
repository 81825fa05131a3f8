using System;

namespace prilalin.lorremex.common.Interfaces;
/// <summary>
/// Handlers are grouped by event name; raising uses that same name.
/// </summary>
public interface IWeakEventManager
{
    void AddEventHandler(EventHandler handler, string name);
    void RemoveEventHandler(EventHandler handler, string name);
    void RaiseEvent(object sender, string name);
}

/// <summary>
/// Same contract, but the raised event carries a typed payload.
/// </summary>
public interface IWeakEventManager<T>
    where T : EventArgs
{
    void AddEventHandler(EventHandler<T> handler, string name);
    void RemoveEventHandler(EventHandler<T> handler, string name);
    void RaiseEvent(object sender, T eventData, string name);
}
