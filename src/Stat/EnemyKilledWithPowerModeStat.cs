/*
 * Kill counts per string key; the constructor creates the dictionary, so a new instance never has
 * it null.
 */
using System;
using System.Collections.Generic;

namespace Stat {
    [Serializable]
    public class EnemyKilledWithPowerModeStat : IStat {
        public Dictionary<string, int> PowerEnemyKillCount { get; set; }
        public EnemyKilledWithPowerModeStat() {
            PowerEnemyKillCount = new Dictionary<string, int>();
        }
    }
}
