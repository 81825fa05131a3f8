/*
 * Adapts the MAUI WeakEventManager to the project's IWeakEventManager interfaces, one form generic
 * over typed event arguments and one for plain EventHandler. Handlers are stored under a string
 * name, and raising that name calls them with the given sender and data.
 */
using prilalin.lorremex.common.Interfaces;

namespace prilalin.lorremex;

public class MauiWeakEventManager<T> : IWeakEventManager<T> where T : EventArgs
{
    private readonly WeakEventManager _manager = new();

    public void AddEventHandler(EventHandler<T> handler, string name)
    {
        _manager.AddEventHandler(handler, name);
    }

    public void RemoveEventHandler(EventHandler<T> handler, string name)
    {
        _manager.RemoveEventHandler(handler, name);
    }

    public void RaiseEvent(object sender, T eventData, string name)
    {
        _manager.HandleEvent(sender, eventData, name);
    }
}

public class MauiWeakEventManager : IWeakEventManager
{
    private readonly WeakEventManager _manager = new();

    public void AddEventHandler(EventHandler handler, string name)
    {
        _manager.AddEventHandler(handler, name);
    }

    public void RemoveEventHandler(EventHandler handler, string name)
    {
        _manager.RemoveEventHandler(handler, name);
    }

    public void RaiseEvent(object sender, string name)
    {
        // Plain handlers take no event data, so EventArgs.Empty is passed on their behalf.
        _manager.HandleEvent(sender, EventArgs.Empty, name);
    }
}
