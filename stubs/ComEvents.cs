// Stand-in for the part of the .NET Framework runtime that binds a COM class's events, which Mono
// lacks: it creates the event provider that [ComEventInterface] on _IAppEvents_Event names, over
// the COM object. The caller disposes the provider through IDisposable.
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using CAN_MonitorApp;

internal static class ComEvents
{
    public static _IAppEvents_Event Bind(object comObject)
    {
        var attribute = (ComEventInterfaceAttribute)Attribute.GetCustomAttribute(
            typeof(_IAppEvents_Event), typeof(ComEventInterfaceAttribute));
        return (_IAppEvents_Event)Activator.CreateInstance(attribute.EventProvider,
            BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null,
            new[] { comObject }, null);
    }
}
