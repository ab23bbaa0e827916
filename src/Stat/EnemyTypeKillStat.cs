/*
 * Serializable stat with a string-to-string map, created empty by the constructor.
 */
using System;
using System.Collections.Generic;

namespace Stat {
	[Serializable]
	public class EnemyTypeKillStat : IStat {
		public Dictionary<string, string> EnemiesCode { get; set; }

		public EnemyTypeKillStat() {
			EnemiesCode = new Dictionary<string, string>();
		}
	}
}
