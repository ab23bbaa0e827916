/*
 * Serializable wrapper for the settings array, the shape requested from the settings endpoint.
 */
using System;
#region using

#endregion

[Serializable]
public  class ServerSettingInfoes
{
    #region Constructors

    public ServerSettingInfoes()
    {
    }

    #endregion Constructors

    #region Fields

    public ServerSettingInfo[] settings;

    #endregion Fields
}
