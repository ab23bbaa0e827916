/*
 * One serializable key/value text pair of a server setting, parsed by
 * ServerSetting.FromSerSettingInfoes.
 */
using System;
#region using
#endregion

[Serializable]
public class ServerSettingInfo
{
    #region Constructors

    public ServerSettingInfo()
    {
    }

    #endregion Constructors

    #region Fields

    public string key;

    public string value;

    #endregion Fields
}
