/*
 * Stat accumulating play time as one float Duration.
 */
using System;

namespace Stat
{
	[Serializable]
	public class TimePlayedStat : IStat
	{
		public float Duration { get; set; }
	}
}
