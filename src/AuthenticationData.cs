/*
 * Serializable login credentials that are stored after a successful login and reused when logging
 * in again.
 */
using System;

[Serializable]
public class AuthenticationData
{
    public string Username { get; set; }

    public string Password { get; set; }

    public int RegionId { get; set; }
}
