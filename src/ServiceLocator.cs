using System;
using UnityDI;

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
