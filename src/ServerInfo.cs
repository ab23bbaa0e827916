/*
 * Holds the server address and protocol as static properties set in the static constructor; only
 * the protocol can change afterwards.
 */
#region using
using UnityEngine;
#endregion

public static class ServerInfo
{
    #region Constructors

    static ServerInfo()
    {
        ServerAddress = "www.gameserver.example:8080";
        Protocol = "http";
    }

    #endregion Constructors

    #region Properties

    public static string ServerAddress { get; private set; }

    public static string Protocol { get; set; }

    #endregion Properties
}
