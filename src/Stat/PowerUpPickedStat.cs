/*
 * Stat counting power-ups picked, defaulting to zero.
 */
using System;

namespace Stat
{
	[Serializable]
	public class PowerUpPickedStat : IStat
	{
		public int PowerUpPickCount { get; set; }
	}
}
