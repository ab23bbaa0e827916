/*
 * Serializable holder for the bearer token that ConnectionService stores after login.
 */
using System;

using Object = System.Object;

[Serializable]
public class AccessInfo
{
    public AccessInfo()
    {
    }

    public string AccessToken { get; set; }
}
