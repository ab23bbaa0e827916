/*
 * Stat counting power mode triggers, defaulting to zero.
 */
using System;

namespace Stat
{
	[Serializable]
	public class PowerModeTriggerStat : IStat
	{
		public int TriggerCount { get; set; }
	}
}
