/*
 * Stat storing the distance moved as one float.
 */
using System;

namespace Stat
{
	[Serializable]
	public class MeterMovedStat : IStat
	{
		public float MeterMoved { get; set; }
	}
}
