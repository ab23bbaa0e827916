using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

public class DependentAttribute : Attribute
{
}

/// <summary>
/// AutoLoad is false unless the attribute usage sets it.
/// </summary>
public class ServiceAttribute : Attribute
{
    public ServiceAttribute()
    {
        AutoLoad = false;
    }

    public bool AutoLoad { get; set; }
}

/// <summary>
/// Interface to implementation registry. Each implementation is one component on a persistent
/// GameObject, created at FinalizeServices when marked [Service(AutoLoad = true)], else on first Resolve.
/// </summary>
public static class ServiceLocator
{
    private static readonly Dictionary<Type, Type> _registrations = new Dictionary<Type, Type>();
    private static readonly Dictionary<Type, object> _instances = new Dictionary<Type, object>();
    private static GameObject _host;
    private static bool _finalized;

    public static void Register<TInterface, TImpl>() where TImpl : MonoBehaviour, TInterface
    {
        _registrations[typeof(TInterface)] = typeof(TImpl);
    }

    public static void FinalizeServices()
    {
        _finalized = true;
        LoadAutoLoadServices();
    }

    public static T Resolve<T>()
    {
        return (T)Resolve(typeof(T));
    }

    private static object Resolve(Type type)
    {
        EnsureHost();
        object instance;
        if (_instances.TryGetValue(type, out instance))
            return instance;
        Type implementation;
        if (!_registrations.TryGetValue(type, out implementation))
            throw new InvalidOperationException("No service registered for " + type);
        // Registered before its fields are filled, so services that depend on each other resolve.
        instance = _host.AddComponent(implementation);
        _instances[type] = instance;
        for (var t = implementation; t != typeof(MonoBehaviour); t = t.BaseType)
            foreach (var field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                                  .Where(f => f.IsDefined(typeof(DependentAttribute), false)))
                field.SetValue(instance, Resolve(field.FieldType));
        return instance;
    }

    // A destroyed host (engine reset) takes its services with it: they are created again.
    private static void EnsureHost()
    {
        if (_host != null)
            return;
        _instances.Clear();
        _host = new GameObject("Services");
        UnityEngine.Object.DontDestroyOnLoad(_host);
        if (_finalized)
            LoadAutoLoadServices();
    }

    private static void LoadAutoLoadServices()
    {
        foreach (var registration in _registrations)
            if ((Attribute.GetCustomAttribute(registration.Value, typeof(ServiceAttribute)) as ServiceAttribute)?.AutoLoad == true)
                Resolve(registration.Key);
    }
}
