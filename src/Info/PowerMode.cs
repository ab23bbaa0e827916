/*
 * Name has a protected setter and, being a property, is not serialized by Unity; EsiPowerModeInfo
 * sets it to "EsiPowerMode" in its constructor.
 */
using System;
using UnityEngine;

namespace Info
{
    [Serializable]
    public class PowerModeInfo
    {
        public string Name { get; protected set; }
    }

    [Serializable]
    public class PowerModeConfig
    {
        public EsiPowerModeInfo EsiPowerModeInfo;
    }

    [Serializable]
    public class EsiPowerModeInfo : PowerModeInfo
    {
        public EsiPowerModeInfo()
        {
            Name = "EsiPowerMode";
        }
    }
}
