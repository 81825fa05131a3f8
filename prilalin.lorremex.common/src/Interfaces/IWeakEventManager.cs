/*
 * Contracts for subscribing, unsubscribing and raising events by name, plus a variant that carries
 * typed EventArgs data.
 */
using System;
using System.Runtime.CompilerServices;

namespace prilalin.lorremex.common.Interfaces;
public interface IWeakEventManager
{
    /// <summary>
    /// CallerMemberName fills eventName with the calling member's name, so a raise from a
    /// differently named method must pass the event name explicitly to match.
    /// </summary>
    void AddEventHandler(EventHandler handler, [CallerMemberName] string eventName = "");
    void RemoveEventHandler(EventHandler handler, [CallerMemberName] string eventName = "");
    void RaiseEvent(object sender, [CallerMemberName] string eventName = "");
}

public interface IWeakEventManager<T>
    where T : EventArgs
{
    void AddEventHandler(EventHandler<T> handler, [CallerMemberName] string eventName = "");
    void RemoveEventHandler(EventHandler<T> handler, [CallerMemberName] string eventName = "");
    void RaiseEvent(object sender, T eventData, [CallerMemberName] string eventName = "");
}
