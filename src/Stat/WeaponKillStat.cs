/*
 * Saved kill counters for four weapons, DastmalYazdi, Cleaver, Machetes and Knife, each defaulting
 * to zero.
 */
using System;

namespace Stat
{
    [Serializable]
    public class WeaponKillStat : IStat
    {
        public int DastmalYazdiKillCount { get; set; }
        public int CleaverKillCount { get; set; }
        public int MachetesKillCount { get; set; }
        public int KnifeKillCount { get; set; }
    }
}
