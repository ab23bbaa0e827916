/*
 * Stat holding the total enemy kill count.
 */
using System;

namespace Stat
{
	[Serializable]
	public class TotalEnemyKillCountStat : IStat
	{
		public int TotalEnemyCount { get; set; }
	}
}
