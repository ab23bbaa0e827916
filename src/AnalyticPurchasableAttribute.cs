using System;

/// <summary>
/// This attribute can be applied only to class types.
/// </summary>
[AttributeUsage(AttributeTargets.Class)]
public class AnalyticPurchasableAttribute : Attribute
{
    public String Category { get; set; }
}
